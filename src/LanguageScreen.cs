using System.Collections;
using UnityEngine;

namespace VI_Millionaire
{
    // The language picker. Choosing an entry reads it back and closes the picker. When the reader
    // has no language of its own yet, it takes the one just chosen.
    public sealed class LanguageScreen : AccessScreen
    {
        /// <summary>
        /// A single shared instance; the private constructor keeps it the only one, so the screen
        /// stack can tell by identity whether the picker is open.
        /// </summary>
        public static readonly LanguageScreen Instance = new LanguageScreen();
        private LanguageScreen()
        {
        }

        private object host;

        public override string Name
        {
            // An empty name, so the opening line is the focused language alone.
            get { return ""; }
        }

        public override bool StillValid
        {
            get { return GameReflect.IsLive(host); }
        }

        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override bool SupportsTypeahead
        {
            get { return false; }
        }

        public void OpenOrRefresh(object languageStep)
        {
            // The step is stored before anything else, so Refresh and Rebuild read the picker the
            // game just handed over.
            host = languageStep;
            if (ScreenStack.IsOpen(this))
            {
                // Already open: the list is rebuilt in place rather than a second copy pushed.
                Refresh(false);
                return;
            }
            ScreenStack.Push(this, -1);
        }

        // The game lights the current language once the picker is up. The reader follows it, so the
        // entry Enter would take is the one announced.
        public void OnSelectionShown(object languageStep)
        {
            host = languageStep;
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            int index = SelectedGameIndex();
            // Nothing lit yet (-1): the cursor stays where it is.
            if (index < 0)
            {
                return;
            }
            FollowGameIndex(index, true);
        }

        // The player chose a language: the entry is read back and the picker closes.
        public void OnConfirmed(object languageStep)
        {
            host = languageStep;
            AccessItem item = Current;
            // A missing entry reads as an empty label, which closes the picker without speaking or
            // detecting a language.
            string label = item != null ? item.Label : "";
            if (string.IsNullOrEmpty(label))
            {
                ScreenStack.Close(this, false);
                return;
            }
            // The reader only takes the language from the choice while it has none of its own set.
            if (string.IsNullOrEmpty(AccessSettings.Language))
            {
                Loc.DetectFrom(label);
            }
            Speech.Say(label, SpeechPriority.High);
            ScreenStack.Close(this, false);
        }

        // One entry per country the picker holds, named by its own text or else by its value.
        public override void Rebuild()
        {
            Items.Clear();
            if (host == null)
            {
                return;
            }
            IList countries = GameReflect.GetList(host, "mCountries");
            if (countries == null)
            {
                return;
            }
            for (int i = 0; i < countries.Count; i++)
            {
                object country = countries[i];
                string label = GameReflect.TextField(country, "mTxt");
                if (string.IsNullOrEmpty(label))
                {
                    // No text on the entry: its value is humanized instead; an entry with neither
                    // is left out.
                    label = MenuHelper.Humanize(GameReflect.GetMember(country, "mCountry"));
                }
                if (string.IsNullOrEmpty(label))
                {
                    continue;
                }
                // GameIndex keeps the country's position in the game's list, so later lookups
                // still match after skipped entries.
                Items.Add(new AccessItem { Label = label, Tag = label, GameIndex = i });
            }
        }

        protected override void AnnounceOpen()
        {
            var item = Current;
            if (item != null)
            {
                Speech.Say(item.Describe(SelectedIndex, Count), SpeechPriority.High);
            }
        }

        protected override void ApplySelection(int index)
        {
        }

        protected override void OnReset()
        {
            host = null;
        }

        protected override int DefaultStartIndex()
        {
            // Opening starts on the entry holding the lit game index, else on the first.
            int selected = SelectedGameIndex();
            int index = Items.FindIndex(item => item.GameIndex == selected);
            if (index >= 0)
            {
                return index;
            }
            return 0;
        }

        // The entry the game has lit: its orange marker is the one showing.
        private int SelectedGameIndex()
        {
            if (host == null)
            {
                return -1;
            }
            IList countries = GameReflect.GetList(host, "mCountries");
            if (countries == null)
            {
                return -1;
            }
            for (int i = 0; i < countries.Count; i++)
            {
                // The first country whose marker is visible wins; none visible gives -1.
                if (GameReflect.IsVisible(GameReflect.GetMember(countries[i], "mOrange")))
                {
                    return i;
                }
            }
            return -1;
        }
    }
}
