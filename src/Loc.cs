/*
 * Looks up the mod's spoken strings by Str key in one of two dictionaries that the static
 * constructor fills before any member is used. Get reads the German table only when German is the
 * current language, then English, then falls back to the key's enum name, so a missing entry is
 * still spoken as something. Format runs the looked-up template through string.Format and returns
 * it unchanged when there are no arguments or the template does not fit them. DetectFrom and the
 * Current property are the two ways to change the shared language, which every later Get and
 * Format call reads.
 */
using System;
using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// The mod's own announcements in English and German. English is used
    /// until a language hint from the game selects German.
    /// </summary>
    public static class Loc
    {
        /// <summary>
        /// Only German is ever compared against; any other value reads from the English table.
        /// </summary>
        public enum Lang
        {
            English,
            German,
        }

        /// <summary>
        /// Shared by every caller; text already returned by Get keeps its language when this
        /// changes later.
        /// </summary>
        private static Lang current = Lang.English;

        /// <summary>
        /// Filled with the indexer, so a key set twice keeps its last text instead of throwing.
        /// </summary>
        private static readonly Dictionary<Str, string> English = new Dictionary<Str, string>();

        /// <summary>
        /// A key absent here falls back to the English text in Get rather than failing.
        /// </summary>
        private static readonly Dictionary<Str, string> German = new Dictionary<Str, string>();

        /// <summary>
        /// Both tables are filled here, before the first Get, so no lookup sees them half built.
        /// </summary>
        static Loc()
        {
            BuildEnglish();
            BuildGerman();
        }

        /// <summary>
        /// Read by Get on every call, so there is no cached translation to refresh after a change.
        /// </summary>
        public static Lang Current
        {
            get { return current; }
            // Setting the language here skips DetectFrom's hint matching and its log line.
            set { current = value; }
        }

        public static string Get(Str key)
        {
            string text;
            // Example: with German current and ModReady in both tables, the German text is
            // returned; with English current the German table is not read at all.
            if (current == Lang.German && German.TryGetValue(key, out text))
            {
                return text;
            }

            if (English.TryGetValue(key, out text))
            {
                return text;
            }

            // Last resort: the enum member's name, such as ModReady, so a key with text in neither
            // table still yields a string rather than null.
            return key.ToString();
        }

        /// <summary>
        /// Fills an announcement's {0}, {1} placeholders from the active language.
        /// </summary>
        public static string Format(Str key, params object[] args)
        {
            string template = Get(key);
            // No arguments means the template is returned as is, with any {0} left in the text; a
            // lone null passed as the params array lands here too.
            if (args == null || args.Length == 0)
            {
                return template;
            }

            try
            {
                // Example: PositionOf with 3 and 10 gives "3 of 10" in English and "3 von 10" in
                // German.
                return string.Format(template, args);
            }
            catch (FormatException)
            {
                // A placeholder index beyond the arguments, such as MatchesFor's {2} given only
                // two values, throws; the raw template is returned instead and Log.Warn reports
                // each key once.
                Log.Warn("Malformed localisation template for " + key.ToString());
                return template;
            }
        }

        /// <summary>
        /// Switches to German when the game's own language name says German,
        /// otherwise English.
        /// </summary>
        public static void DetectFrom(string gameLanguageHint)
        {
            // A null or empty hint changes nothing, so an unreadable setting keeps the language
            // already chosen.
            if (string.IsNullOrEmpty(gameLanguageHint))
            {
                return;
            }

            // Lowercasing first lets "German", "Deutsch" and "DE" all match; "de-DE" matches
            // through the prefix test.
            string hint = gameLanguageHint.ToLowerInvariant();
            if (hint.Contains("german") || hint.Contains("deutsch") || hint.StartsWith("de"))
            {
                current = Lang.German;
                Log.Info("Mod announcements set to German.");
            }
            else
            {
                // Any other non-empty hint switches back to English, even after German was
                // selected earlier.
                current = Lang.English;
            }
        }

        /// <summary>
        /// Placeholders are positional: each {n} needs a matching argument passed through Format,
        /// and the German text for the same key keeps the same numbering so one call serves both
        /// languages.
        /// </summary>
        private static void BuildEnglish()
        {
            Dictionary<Str, string> e = English;
            // Names F6 as the key list key, as HelpGlobal does; the two strings change together in
            // both languages.
            e[Str.ModReady] = "Millionaire accessibility ready. Press F6 for the key list";
            e[Str.NoScreenReader] = "No screen reader detected. Speech may be silent";
            e[Str.SpeechOn] = "Speech on";
            e[Str.SpeechOff] = "Speech off";
            e[Str.NothingToRepeat] = "Nothing to repeat";
            e[Str.HistoryEmpty] = "History is empty";
            e[Str.HistoryOldest] = "Oldest";
            e[Str.HistoryNewest] = "Newest";
            e[Str.PositionOf] = "{0} of {1}";
            e[Str.MenuClosed] = "Menu closed";
            e[Str.NoItems] = "Nothing here";
            e[Str.Unavailable] = "unavailable";
            e[Str.Disabled] = "disabled";
            e[Str.TypeToSearch] = "Type to search";
            e[Str.SearchCleared] = "Search cleared";
            e[Str.NoMatchesFor] = "No matches for {0}";
            // Three arguments, spoken in the order given: 2, 5 and "ca" give "2 of 5 matches for
            // ca".
            e[Str.MatchesFor] = "{0} of {1} matches for {2}";
            e[Str.EndOfList] = "End of list";
            e[Str.StartOfList] = "Start of list";
            // Lowercase fragments rather than sentences, like Unavailable and Disabled above,
            // unlike the capitalised messages around them.
            e[Str.Selected] = "selected";
            e[Str.NotSelected] = "not selected";
            e[Str.Purchased] = "purchased";
            e[Str.NotPurchased] = "not purchased";
            e[Str.PressEnterToBuy] = "press Enter to buy";
            e[Str.PressSpaceToBuy] = "press Space to buy";
            e[Str.PacksChosen] = "{0} packs chosen";
            e[Str.NeedMorePacks] = "choose at least {0}";
            e[Str.TimerOn] = "countdown on";
            e[Str.TimerOff] = "no countdown";
            e[Str.Balance] = "Balance {0}";
            e[Str.Price] = "price {0}";
            e[Str.Question] = "Question";
            e[Str.QuestionNumber] = "Question {0}";
            e[Str.NoQuestion] = "No question on screen";
            e[Str.AnswerRemoved] = "{0} removed";
            e[Str.AnswersRemaining] = "Remaining: {0}";
            e[Str.LockedIn] = "Locked in {0}";
            e[Str.AnswerCorrect] = "Correct";
            e[Str.AnswerWrong] = "Wrong";
            e[Str.CorrectAnswerWas] = "The correct answer was {0}";
            e[Str.ConfirmPrompt] = "Confirm";
            e[Str.CandidateAge] = "age {0}";
            e[Str.WonTopPrize] = "You have won {0}";
            e[Str.WalkedAway] = "You walked away";
            // The three certainty phrases begin with "and" or "but", so they only read as the tail
            // of another sentence.
            e[Str.CertaintySure] = "and is sure";
            e[Str.CertaintyFairly] = "and is fairly sure";
            e[Str.CertaintyUnsure] = "but is not sure";
            e[Str.PrizeLadder] = "Prize ladder";
            e[Str.PlayingFor] = "Playing for {0}";
            e[Str.Guaranteed] = "Guaranteed {0}";
            e[Str.GuaranteedNothing] = "Nothing guaranteed yet";
            e[Str.SafeLevel] = "safe level";
            e[Str.CurrentLevel] = "current";
            e[Str.LadderEmpty] = "Prize ladder not available";
            e[Str.Lifelines] = "Lifelines";
            e[Str.LifelineAvailable] = "available";
            e[Str.LifelineUsed] = "already used";
            e[Str.LifelineNone] = "No lifelines left";
            e[Str.AudienceVote] = "Audience vote";
            e[Str.NoAudienceResults] = "No audience results yet";
            e[Str.FriendSays] = "{0} says {1}";
            // TimeRemaining and TimeAlmostUp both take one number; the second drops "left" for a
            // shorter message.
            e[Str.TimeRemaining] = "{0} seconds left";
            e[Str.NoTimer] = "No timer running";
            e[Str.TimeAlmostUp] = "{0} seconds";
            e[Str.CallAFriend] = "Phone a friend";
            e[Str.DeadEndPanel] = "warning, not accessible";
            e[Str.DeadEndPanelDetail] = "This opens a panel the mod cannot read, and the keyboard cannot close it again. There is no way back to the menu from it without a controller or restarting the game. Nothing here is lost by leaving it alone";
            e[Str.Credits] = "Credits";
            e[Str.Loading] = "Loading";
            e[Str.PressAnyKey] = "Press any key to continue";
            e[Str.Paused] = "Paused";
            e[Str.Resumed] = "Resumed";
            e[Str.YouAreOut] = "You are out";
            e[Str.YouWon] = "You won";
            e[Str.MatchOver] = "Match over";
            e[Str.LobbyStatus] = "Lobby";
            e[Str.NoLobbyInfo] = "No lobby information";
            e[Str.Players] = "Players {0}";
            e[Str.PlayersJoined] = "{0} players in the lobby";
            e[Str.Rank] = "Rank {0} of {1}";
            e[Str.Eliminated] = "{0} eliminated";
            e[Str.Remaining] = "{0} still playing";
            e[Str.OnlineStandings] = "Standings";
            e[Str.OnlineScore] = "Score {0}";
            e[Str.PlayerOut] = "out";
            e[Str.ThatsYou] = "you";
            e[Str.YourName] = "Playing as {0}";
            e[Str.WaitingForPlayers] = "Waiting for players";
            e[Str.MatchStarting] = "Match starting";
            e[Str.StartingIn] = "Starting in {0}";
            e[Str.FinalStandings] = "Final standings";
            // A long and a short form of the same notice; the German texts keep the English term
            // in both.
            e[Str.SuddenDeath] = "Sudden death. The clock gets shorter with every question";
            e[Str.SuddenDeathShort] = "Sudden death";
            e[Str.Spectating] = "You are now watching the rest of the match";
            e[Str.OnlineDisconnected] = "Disconnected from the match";
            e[Str.OnlineUnavailable] = "Online play is not available";
            e[Str.OnlineNoInternet] = "No internet connection";
            e[Str.OnlineTimeout] = "The server did not answer";
            e[Str.OnlineOtherError] = "The online service reported an error";
            e[Str.Leaderboard] = "Leaderboard";
            // Same English text as Loading but its own key, so the two can differ in German, where
            // they do ("Wird geladen" against "Lädt").
            e[Str.LeaderboardLoading] = "Loading";
            e[Str.LeaderboardFailed] = "The leaderboard could not be loaded";
            e[Str.LeaderboardRange] = "Places {0} to {1}";
            e[Str.YourPlace] = "Your place {0}";
            e[Str.CandidateInfo] = "Candidate {0}";
            e[Str.Job] = "job {0}";
            e[Str.Hobby] = "hobby {0}";
            e[Str.ScreenDumpWritten] = "Screen written to {0}";
            e[Str.ScreenDumpFailed] = "Could not write the screen dump";
            // HelpText.Speak reads HelpTitle, HelpNavigation, HelpGlobal, HelpGameplay, HelpOnline
            // and HelpEnd in that order; HelpText.Lines yields the same list without HelpEnd.
            e[Str.HelpTitle] = "Millionaire accessibility keys";
            // These help strings name keys only as spoken text; nothing in Loc binds them, so a
            // changed key binding needs the English and German texts edited as well.
            e[Str.HelpGlobal] = "F1 where am I. F2 repeat. F3 speech on or off. F6 this key list. F7 write the screen to a file. Comma and period step back and forward through what was said. Shift plus comma or period jumps to the oldest or newest";
            e[Str.HelpNavigation] = "Arrow keys move. Enter activates. Space describes the focused item in full. Escape or Backspace goes back. Home and End jump to the first and last item. In long lists, type letters to search";
            e[Str.HelpGameplay] = "R repeats the question and all answers. N the question number. L the prize ladder. M what you are playing for. W what you have guaranteed. J the lifelines and which are left. P the audience vote. T time remaining. I the candidate biography. Alt plus M your shop balance";
            e[Str.HelpOnline] = "Online: O lobby status. U your rank, score and how many are left. S opens and closes the standings, which you can walk with the arrows";
            e[Str.HelpEnd] = "End of key list";
            // The placeholders are the skipped hooks and then all hooks.
            e[Str.HooksSkipped] = "{0} of {1} game hooks did not install, so some announcements are off";
        }

        private static void BuildGerman()
        {
            // Statement order differs from BuildEnglish in places, such as LobbyStatus; only the
            // key matters for lookup.
            Dictionary<Str, string> d = German;
            d[Str.ModReady] = "Millionär Barrierefreiheit bereit. F6 für die Tastenliste";
            d[Str.NoScreenReader] = "Kein Screenreader erkannt. Sprache bleibt möglicherweise stumm";
            d[Str.SpeechOn] = "Sprache ein";
            d[Str.SpeechOff] = "Sprache aus";
            d[Str.NothingToRepeat] = "Nichts zu wiederholen";
            d[Str.HistoryEmpty] = "Verlauf ist leer";
            d[Str.HistoryOldest] = "Ältester Eintrag";
            d[Str.HistoryNewest] = "Neuester Eintrag";
            d[Str.PositionOf] = "{0} von {1}";
            d[Str.MenuClosed] = "Menü geschlossen";
            d[Str.NoItems] = "Nichts vorhanden";
            d[Str.Unavailable] = "nicht verfügbar";
            d[Str.Disabled] = "deaktiviert";
            d[Str.TypeToSearch] = "Buchstaben tippen zum Suchen";
            d[Str.SearchCleared] = "Suche gelöscht";
            d[Str.NoMatchesFor] = "Keine Treffer für {0}";
            d[Str.MatchesFor] = "{0} von {1} Treffern für {2}";
            d[Str.EndOfList] = "Ende der Liste";
            d[Str.StartOfList] = "Anfang der Liste";
            d[Str.Selected] = "ausgewählt";
            d[Str.NotSelected] = "nicht ausgewählt";
            d[Str.Purchased] = "gekauft";
            d[Str.NotPurchased] = "nicht gekauft";
            d[Str.PressEnterToBuy] = "Enter zum Kaufen";
            d[Str.PressSpaceToBuy] = "Leertaste zum Kaufen";
            d[Str.PacksChosen] = "{0} Pakete gewählt";
            d[Str.NeedMorePacks] = "mindestens {0} wählen";
            d[Str.TimerOn] = "mit Countdown";
            d[Str.TimerOff] = "ohne Countdown";
            d[Str.Balance] = "Guthaben {0}";
            d[Str.Price] = "Preis {0}";
            d[Str.Question] = "Frage";
            d[Str.QuestionNumber] = "Frage {0}";
            d[Str.NoQuestion] = "Keine Frage auf dem Bildschirm";
            d[Str.AnswerRemoved] = "{0} entfernt";
            d[Str.AnswersRemaining] = "Übrig: {0}";
            d[Str.LockedIn] = "{0} eingeloggt";
            d[Str.AnswerCorrect] = "Richtig";
            d[Str.AnswerWrong] = "Falsch";
            d[Str.CorrectAnswerWas] = "Die richtige Antwort war {0}";
            d[Str.ConfirmPrompt] = "Bestätigen";
            d[Str.CandidateAge] = "Alter {0}";
            // German messages address the player with the formal Sie, as the other sentences here
            // do.
            d[Str.WonTopPrize] = "Sie haben {0} gewonnen";
            d[Str.WalkedAway] = "Sie sind ausgestiegen";
            d[Str.CertaintySure] = "und ist sicher";
            d[Str.CertaintyFairly] = "und ist ziemlich sicher";
            d[Str.CertaintyUnsure] = "ist sich aber nicht sicher";
            d[Str.PrizeLadder] = "Gewinnleiter";
            d[Str.PlayingFor] = "Es geht um {0}";
            d[Str.Guaranteed] = "Sicher {0}";
            d[Str.GuaranteedNothing] = "Noch nichts sicher";
            d[Str.SafeLevel] = "Sicherheitsstufe";
            d[Str.CurrentLevel] = "aktuell";
            d[Str.LadderEmpty] = "Gewinnleiter nicht verfügbar";
            d[Str.Lifelines] = "Joker";
            d[Str.LifelineAvailable] = "verfügbar";
            d[Str.LifelineUsed] = "bereits benutzt";
            d[Str.LifelineNone] = "Keine Joker mehr";
            d[Str.AudienceVote] = "Publikumsjoker";
            d[Str.NoAudienceResults] = "Noch kein Publikumsergebnis";
            d[Str.FriendSays] = "{0} sagt {1}";
            d[Str.TimeRemaining] = "Noch {0} Sekunden";
            d[Str.NoTimer] = "Kein Timer aktiv";
            d[Str.TimeAlmostUp] = "{0} Sekunden";
            d[Str.CallAFriend] = "Telefonjoker";
            d[Str.DeadEndPanel] = "Achtung, nicht zugänglich";
            d[Str.DeadEndPanelDetail] = "Dies öffnet ein Fenster, das der Mod nicht vorlesen kann und das sich mit der Tastatur nicht wieder schließen lässt. Ohne Controller oder Neustart führt kein Weg zurück ins Menü. Sie verpassen nichts, wenn Sie es auslassen";
            d[Str.Credits] = "Abspann";
            d[Str.Loading] = "Lädt";
            d[Str.PressAnyKey] = "Beliebige Taste zum Fortfahren";
            d[Str.Paused] = "Pausiert";
            d[Str.Resumed] = "Fortgesetzt";
            d[Str.LobbyStatus] = "Lobby";
            d[Str.YouAreOut] = "Sie sind ausgeschieden";
            d[Str.YouWon] = "Sie haben gewonnen";
            d[Str.MatchOver] = "Spiel beendet";
            d[Str.NoLobbyInfo] = "Keine Lobby-Informationen";
            d[Str.Players] = "Spieler {0}";
            d[Str.PlayersJoined] = "{0} Spieler in der Lobby";
            d[Str.Rank] = "Rang {0} von {1}";
            d[Str.Eliminated] = "{0} ausgeschieden";
            d[Str.Remaining] = "{0} noch im Spiel";
            d[Str.OnlineStandings] = "Rangliste";
            d[Str.OnlineScore] = "Punkte {0}";
            d[Str.PlayerOut] = "ausgeschieden";
            d[Str.ThatsYou] = "Sie";
            d[Str.YourName] = "Sie spielen als {0}";
            d[Str.WaitingForPlayers] = "Warten auf Spieler";
            d[Str.MatchStarting] = "Das Spiel beginnt";
            d[Str.StartingIn] = "Start in {0}";
            d[Str.FinalStandings] = "Endstand";
            d[Str.SuddenDeath] = "Sudden Death. Die Zeit wird mit jeder Frage kürzer";
            d[Str.SuddenDeathShort] = "Sudden Death";
            d[Str.Spectating] = "Sie sehen dem restlichen Spiel zu";
            d[Str.OnlineDisconnected] = "Verbindung zum Spiel verloren";
            d[Str.OnlineUnavailable] = "Online-Spiel ist nicht verfügbar";
            d[Str.OnlineNoInternet] = "Keine Internetverbindung";
            d[Str.OnlineTimeout] = "Der Server hat nicht geantwortet";
            d[Str.OnlineOtherError] = "Der Online-Dienst meldet einen Fehler";
            d[Str.Leaderboard] = "Bestenliste";
            d[Str.LeaderboardLoading] = "Wird geladen";
            d[Str.LeaderboardFailed] = "Die Bestenliste konnte nicht geladen werden";
            d[Str.LeaderboardRange] = "Plätze {0} bis {1}";
            d[Str.YourPlace] = "Ihr Platz {0}";
            d[Str.CandidateInfo] = "Kandidat {0}";
            d[Str.Job] = "Beruf {0}";
            d[Str.Hobby] = "Hobby {0}";
            d[Str.ScreenDumpWritten] = "Bildschirm gespeichert unter {0}";
            d[Str.ScreenDumpFailed] = "Bildschirmauszug konnte nicht geschrieben werden";
            d[Str.HelpTitle] = "Tastenliste Millionär Barrierefreiheit";
            // Keys appear under their German keyboard names, such as Umschalt for Shift here and
            // Pos1 for Home below.
            d[Str.HelpGlobal] = "F1 wo bin ich. F2 wiederholen. F3 Sprache ein oder aus. F6 diese Tastenliste. F7 Bildschirm in Datei schreiben. Komma und Punkt gehen im Gesprochenen zurück und vor. Umschalt plus Komma oder Punkt springt zum ältesten oder neuesten Eintrag";
            d[Str.HelpNavigation] = "Pfeiltasten bewegen. Enter aktiviert. Leertaste beschreibt den Eintrag ausführlich. Escape oder Rücktaste geht zurück. Pos1 und Ende springen zum ersten und letzten Eintrag. In langen Listen Buchstaben tippen zum Suchen";
            d[Str.HelpGameplay] = "R wiederholt Frage und alle Antworten. N die Fragenummer. L die Gewinnleiter. M worum gespielt wird. W was sicher ist. J die Joker und welche noch übrig sind. P das Publikumsergebnis. T die Restzeit. I die Kandidatenbiografie. Alt plus M das Guthaben im Shop";
            d[Str.HelpOnline] = "Online: O Lobby-Status. U Rang, Punkte und wie viele noch im Spiel sind. S öffnet und schließt die Rangliste, die Sie mit den Pfeiltasten durchgehen";
            d[Str.HelpEnd] = "Ende der Tastenliste";
            // Keeps the placeholder order of the English entry, so one Format call fits both
            // languages.
            d[Str.HooksSkipped] = "{0} von {1} Spiel-Hooks wurden nicht installiert, daher fehlen einige Ansagen";
        }
    }
}
