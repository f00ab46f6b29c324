/*
 * Keeps the mod's options as MelonPreferences entries and mirrors each one into a static property
 * that the rest of the mod reads. Initialize must run first: it creates the category and the
 * entries, then calls Reload. Reload copies every entry value into its property and pushes the
 * logging flag to Log and the language to Loc. Until Initialize has run, the properties hold their
 * initializers and Reload does nothing.
 */
using MelonLoader;

namespace VI_Millionaire
{
    /// <summary>
    /// Every setting the mod reads, kept in one MelonPreferences category so a player can change
    /// them in the loader's preferences file. The properties hold the values last loaded, so a
    /// change takes effect when the preferences are saved and Reload runs.
    /// </summary>
    public static class AccessSettings
    {
        /// <summary>
        /// Null until Initialize runs; Reload tests this field alone before it touches any entry.
        /// </summary>
        private static MelonPreferences_Category category;
        private static MelonPreferences_Entry<bool> typeahead;
        private static MelonPreferences_Entry<int> typeaheadMinItems;
        private static MelonPreferences_Entry<bool> announcePosition;
        private static MelonPreferences_Entry<bool> wrapNavigation;
        private static MelonPreferences_Entry<bool> announceAnswerLetters;
        private static MelonPreferences_Entry<bool> autoReadAnswers;
        private static MelonPreferences_Entry<bool> autoReadAudience;
        private static MelonPreferences_Entry<bool> announceTimer;
        private static MelonPreferences_Entry<bool> announceLoadingTips;
        private static MelonPreferences_Entry<bool> linearGrids;
        private static MelonPreferences_Entry<bool> verboseLogging;
        private static MelonPreferences_Entry<bool> showOverlay;
        private static MelonPreferences_Entry<bool> showConsole;
        private static MelonPreferences_Entry<string> language;

        /// <summary>
        /// These initializers serve twice: callers read them before Initialize, and Initialize
        /// passes each one to CreateEntry as the entry's default, so a changed initializer changes
        /// the stored default.
        /// </summary>
        public static bool Typeahead { get; private set; } = true;
        public static int TypeaheadMinItems { get; private set; } = 8;
        public static bool AnnouncePosition { get; private set; } = true;
        public static bool WrapNavigation { get; private set; } = false;
        public static bool AnnounceAnswerLetters { get; private set; } = true;
        public static bool AutoReadAnswers { get; private set; } = true;
        public static bool AutoReadAudience { get; private set; } = true;
        public static bool AnnounceTimer { get; private set; } = true;
        public static bool AnnounceLoadingTips { get; private set; } = true;
        public static bool LinearGrids { get; private set; } = true;
        public static bool VerboseLogging { get; private set; } = false;
        public static bool ShowOverlay { get; private set; } = false;
        public static bool ShowConsole { get; private set; } = false;
        public static string Language { get; private set; } = "";

        public static void Initialize()
        {
            // The first argument is the section identifier in the preferences file, the second the
            // display name; each entry below is created with identifier, default, display name and
            // description.
            category = MelonPreferences.CreateCategory("VI_Millionaire", "VI Millionaire");
            typeahead = category.CreateEntry("Typeahead", Typeahead, "Type-ahead search", "Letters search the longer lists.");
            typeaheadMinItems = category.CreateEntry("TypeaheadMinItems", TypeaheadMinItems, "Type-ahead minimum", "Lists shorter than this never search.");
            announcePosition = category.CreateEntry("AnnouncePosition", AnnouncePosition, "Announce position", "Says \"3 of 10\" after each row.");
            wrapNavigation = category.CreateEntry("WrapNavigation", WrapNavigation, "Wrap navigation", "Moving past the end of a list goes back to its start.");
            announceAnswerLetters = category.CreateEntry("AnnounceAnswerLetters", AnnounceAnswerLetters, "Answer letters", "Reads A, B, C or D before each answer.");
            autoReadAnswers = category.CreateEntry("AutoReadAnswers", AutoReadAnswers, "Read answers", "Reads every answer with a new question.");
            autoReadAudience = category.CreateEntry("AutoReadAudience", AutoReadAudience, "Read audience vote", "Reads the audience vote once it settles.");
            announceTimer = category.CreateEntry("AnnounceTimer", AnnounceTimer, "Announce timer", "Says the seconds left as the clock runs down.");
            announceLoadingTips = category.CreateEntry("AnnounceLoadingTips", AnnounceLoadingTips, "Loading tips", "Reads the tip on the loading screen.");
            linearGrids = category.CreateEntry("LinearGrids", LinearGrids, "Linear grids", "The mod's own arrows drive the answer, friend, option and pack lists.");
            verboseLogging = category.CreateEntry("VerboseLogging", VerboseLogging, "Verbose logging", "Writes debug lines and everything spoken to the log.");
            showOverlay = category.CreateEntry("ShowOverlay", ShowOverlay, "Overlay", "Draws the name of the current screen for sighted helpers.");
            showConsole = category.CreateEntry("ShowConsole", ShowConsole, "Show console", "Keeps the loader's console window visible.");
            language = category.CreateEntry("Language", Language, "Language", "English or German; empty follows the game's language.");
            // Without this call the properties would keep their initializers even when the
            // preferences file holds other values.
            Reload();
        }

        /// <summary>Reads every entry again and applies the settings that act outside a read.</summary>
        public static void Reload()
        {
            // Reload called before Initialize returns here, because every entry field is still
            // null and reading its Value would throw.
            if (category == null) return;

            Typeahead = typeahead.Value;
            TypeaheadMinItems = typeaheadMinItems.Value;
            AnnouncePosition = announcePosition.Value;
            WrapNavigation = wrapNavigation.Value;
            AnnounceAnswerLetters = announceAnswerLetters.Value;
            AutoReadAnswers = autoReadAnswers.Value;
            AutoReadAudience = autoReadAudience.Value;
            AnnounceTimer = announceTimer.Value;
            AnnounceLoadingTips = announceLoadingTips.Value;
            LinearGrids = linearGrids.Value;
            VerboseLogging = verboseLogging.Value;
            ShowOverlay = showOverlay.Value;
            ShowConsole = showConsole.Value;
            // A null read from the file becomes "", so Language is never null for Loc.
            Language = language.Value ?? "";

            // Set again on every reload, so turning verbose logging off takes effect at the next
            // Reload, not only at start-up.
            Log.Verbose = VerboseLogging;
            // An empty language leaves the mod following the game's own language.
            Loc.DetectFrom(Language);
        }
    }
}
