using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Text;
using UnityEngine;

namespace VI_Millionaire
{
    /// <summary>
    /// Where an online match stands and who is in it.
    ///
    /// The match state is read directly from the running match object. The gameplay controller
    /// keeps the running score lines (mOnlineLineScores), the lobby keeps the full player table
    /// (mOnlinePlayers), and GetSortedPlayers() puts the players in rank order.
    /// </summary>
    public static class OnlineFlow
    {
        /// <summary>A single row of the final standings, reduced to what a blind player needs.</summary>
        public struct Standing
        {
            public int Rank;
            public string Name;
            public string Score;
            public string Level;
            public bool IsLocal;
            public bool IsOut;
        }

        /// <summary>
        /// Cached together with the frame it was read in; see Game.
        /// </summary>
        private static object cachedGame;
        private static int cachedGameFrame = -1;

        private static string lastState = "";
        private static int lastEliminated = -1;
        /// <summary>
        /// Starts at negative infinity, so the first elimination count is never held back by the
        /// cooldown.
        /// </summary>
        private static float lastEliminatedAt = float.NegativeInfinity;
        /// <summary>
        /// The frame in which the rank summary was last handed out; -1 means never.
        /// </summary>
        private static int summaryFrame = -1;

        /// <summary>Where the last standings read came from, for logs.</summary>
        public static string LastSource = "none";

        /// <summary>How long the same elimination count is given before it may be spoken again.</summary>
        private const float EliminationCooldownSeconds = 4f;

        /// <summary>
        /// The running match object, found by member access in Unity.
        ///
        /// Resolved once per rendered frame: GetStatic pays its reflection cost on every call, and
        /// this sits behind every screen that shows rank, score or standings.
        /// </summary>
        public static object Game
        {
            get
            {
                int frame;
                // Reading Time can throw outside the main thread. The result is then -1, which
                // still caches, against frame -1.
                try { frame = Time.frameCount; }
                catch { frame = -1; }

                if (frame == cachedGameFrame) return cachedGame;

                cachedGameFrame = frame;

                var game = GameReflect.GetStatic<object>("OnlineGameplay", "sInstance", null);
                // Falls back to searching the scene when the static instance is missing or
                // destroyed.
                if (!GameReflect.Alive(game)) game = GameReflect.FindActive("OnlineGameplay");
                // A destroyed object is stored as null, so callers can test against null alone.
                cachedGame = GameReflect.Alive(game) ? game : null;
                return cachedGame;
            }
        }

        /// <summary>The match lobby. It holds the player table.</summary>
        public static object Lobby
        {
            get { return GameReflect.GetMember(Game, "mOnlineLobby"); }
        }

        /// <summary>True while the running match is an online one, whatever the screen shows.</summary>
        public static bool Active
        {
            get
            {
                // Either source counts: the controller's flag, or a live match object.
                if (GameReflect.Get<bool>(Gameplay.Controller, "mIsOnlineMode", false)) return true;
                return Game != null;
            }
        }

        /// <summary>The match state machine value, for logging only. Never speak this.</summary>
        public static string State
        {
            get
            {
                var state = GameReflect.GetMember(Game, "mGameState");
                return state != null ? state.ToString() : "";
            }
        }

        /// <summary>True once the match has gone to sudden death.</summary>
        public static bool SuddenDeath
        {
            get { return GameReflect.Get<bool>(Game, "mSuddenDeath", false); }
        }

        /// <summary>True when this machine's contestant is eliminated.</summary>
        public static bool Lost
        {
            get { return GameReflect.Get<bool>(Game, "mLost", false); }
        }

        /// <summary>True when this machine's contestant won.</summary>
        public static bool Won
        {
            get { return GameReflect.Get<bool>(Game, "mWon", false); }
        }

        /// <summary>True once the match object reports itself finished.</summary>
        public static bool Finished
        {
            get { return GameReflect.Get<bool>(Game, "mGameFinished", false); }
        }

        /// <summary>
        /// How many players took part, taken from the lobby's own table and falling back to what
        /// is still standing.
        /// </summary>
        public static int Total
        {
            get
            {
                int fromLobby = PlayerTableCount();
                // An empty or missing lobby table gives 0 or -1, and then the count of those still
                // playing is used.
                if (fromLobby > 0) return fromLobby;

                // A lost player keeps their rank slot, so those still standing is a lower bound.
                int standing = StillPlaying;
                return standing > 0 ? standing : 0;
            }
        }

        /// <summary>This machine's current position among the players.</summary>
        public static int Rank
        {
            get { return GameReflect.Get<int>(Game, "mCurrentPos", -1); }
        }

        /// <summary>This machine's current score.</summary>
        public static int Score
        {
            get { return GameReflect.Get<int>(Game, "mCurrentPlayerScore", -1); }
        }

        /// <summary>How many players are still in the match.</summary>
        public static int StillPlaying
        {
            get { return GameReflect.Get<int>(Game, "mPlayerCount", -1); }
        }

        /// <summary>How many players are out. The lobby table's count minus the ones still standing.</summary>
        public static int Eliminated
        {
            get
            {
                // Not Total, whose fallback is the count still standing and would always give 0.
                int total = PlayerTableCount();
                int standing = StillPlaying;
                // Only trusted when both figures are readable and consistent. Eight in the table
                // and five standing gives three out.
                if (total > 0 && standing >= 0 && total >= standing) return total - standing;

                // Fall back to counting out players from the lobby's own table, if present.
                int counted = CountEliminated();
                if (counted >= 0) return counted;

                return -1;
            }
        }

        /// <summary>
        /// One line describing rank and score, for the score and rank actions. Empty when the
        /// match cannot be read.
        /// </summary>
        public static string RankSummary()
        {
            if (Game == null) return "";

            var sb = new StringBuilder();

            int total = Total;
            int rank = Rank;
            // Rank is given only when both figures are positive; otherwise the player count is
            // given on its own.
            if (rank > 0 && total > 0) sb.Append(Loc.Format(Str.Rank, rank, total));
            else if (total > 0) sb.Append(Loc.Format(Str.Players, total));

            int score = Score;
            // -1 means unreadable, so a real score of 0 is still spoken.
            if (score >= 0)
            {
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(Loc.Format(Str.OnlineScore, score));
            }

            int eliminated = Eliminated;
            int remaining = StillPlaying;
            // Both figures must be readable, or the summary would speak a -1.
            if (eliminated >= 0 && remaining >= 0)
            {
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(EliminationSummary(eliminated, remaining));
            }

            if (SuddenDeath)
            {
                if (sb.Length > 0) sb.Append(". ");
                sb.Append(Loc.Get(Str.SuddenDeathShort));
            }

            return sb.ToString();
        }

        /// <summary>
        /// The final standings in rank order, best first.
        ///
        /// Three sources, tried in order: the running score lines (mOnlineLineScores), the game's
        /// own rank ordering (GetSortedPlayers), and the lobby's player table sorted by score.
        /// </summary>
        public static List<Standing> Standings()
        {
            // Each source is used only if it yields at least one row, and LastSource records which
            // one did.
            var result = FromLineScores();
            if (result.Count > 0)
            {
                LastSource = "lineScores";
                return result;
            }

            result = FromSortedPlayers();
            if (result.Count > 0)
            {
                LastSource = "sortedPlayers";
                return result;
            }

            result = FromPlayerTable();
            LastSource = result.Count > 0 ? "playerTable" : "none";
            return result;
        }

        /// <summary>
        /// Logs the whole picture in one line, so the log alone tells which object has the
        /// standings and what it holds.
        /// </summary>
        public static void LogSnapshot(string where)
        {
            if (!AccessSettings.VerboseLogging) return;

            try
            {
                var sb = new StringBuilder();
                sb.Append("[online] ").Append(where);
                sb.Append(" active=").Append(Active);
                sb.Append(" state='").Append(State).Append('\'');
                sb.Append(" game=").Append(Game != null);
                sb.Append(" lobby=").Append(Lobby != null);
                sb.Append(" total=").Append(Total);
                sb.Append(" rank=").Append(Rank);
                sb.Append(" score=").Append(Score);
                sb.Append(" out=").Append(Eliminated);
                sb.Append(" sudden=").Append(SuddenDeath);

                // Reading standings here sets LastSource, so the source is appended only after
                // this call.
                var rows = Standings();
                sb.Append(" source=").Append(LastSource);
                sb.Append(" rows=").Append(rows.Count);
                // Only the first three rows are logged, to keep the line short.
                for (int i = 0; i < rows.Count && i < 3; i++)
                    sb.Append(" [").Append(i).Append("]'").Append(Describe(rows[i])).Append('\'');

                Log.Speech(sb.ToString());
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.LogSnapshot", ex); }
        }

        /// <summary>A single standings row as one line, for logs and screen lists alike.</summary>
        public static string Describe(Standing row)
        {
            var sb = new StringBuilder();
            // A rank of 0 or less is left out rather than spoken as "0.".
            if (row.Rank > 0) sb.Append(row.Rank).Append(". ");
            sb.Append(string.IsNullOrEmpty(row.Name) ? Loc.Get(Str.Unavailable) : row.Name);

            if (!string.IsNullOrEmpty(row.Score)) sb.Append(": ").Append(row.Score);
            if (!string.IsNullOrEmpty(row.Level)) sb.Append(". ").Append(row.Level);
            if (row.IsLocal) sb.Append(". ").Append(Loc.Get(Str.ThatsYou));
            if (row.IsOut) sb.Append(". ").Append(Loc.Get(Str.PlayerOut));

            return sb.ToString();
        }

        private static List<Standing> FromLineScores()
        {
            var result = new List<Standing>();
            try
            {
                var lines = GameReflect.GetList(Gameplay.Controller, "mOnlineLineScores");
                if (lines == null) return result;

                for (int i = 0; i < lines.Count; i++)
                {
                    var line = lines[i];
                    // Null entries are skipped, so the list may come out shorter than the line
                    // count.
                    if (line == null) continue;

                    var player = GameReflect.GetMember(line, "mPlayer");
                    bool local = GameReflect.Get<bool>(line, "mLocalPlayer", false)
                              || GameReflect.Get<bool>(player, "mLocalPlayer", false);

                    // A line with a dead player object is skipped, unless it is the local player's
                    // own line.
                    if (!GameReflect.Alive(player) && !local) continue;

                    string name = GameReflect.TextField(line, "mPlayerName");
                    if (string.IsNullOrEmpty(name)) name = GameReflect.Get<string>(player, "mDisplayedName", "");
                    // A line with no name from either the text or the player is dropped.
                    if (string.IsNullOrEmpty(name)) continue;

                    result.Add(new Standing
                    {
                        Rank = ParseRank(GameReflect.TextField(line, "mRank"), result.Count + 1),
                        Name = name,
                        Score = GameReflect.TextField(line, "mScore"),
                        Level = DescribeLevel(GameReflect.TextField(line, "mPalier")),
                        IsLocal = local,
                        IsOut = GameReflect.Get<bool>(player, "mLost", false) || (local && Lost)
                    });
                }
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.FromLineScores", ex); }
            return result;
        }

        private static List<Standing> FromSortedPlayers()
        {
            var result = new List<Standing>();
            try
            {
                // The match computes its own ranking with this, called without arguments.
                var sorted = GameReflect.InvokeResult<object>(Game, "GetSortedPlayers", null) as IList;
                if (sorted == null) return result;

                for (int i = 0; i < sorted.Count; i++)
                {
                    Standing row;
                    // The position in the sorted list becomes the rank, starting from 1.
                    if (FromPlayer(sorted[i], i + 1, out row)) result.Add(row);
                }
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.FromSortedPlayers", ex); }
            return result;
        }

        private static List<Standing> FromPlayerTable()
        {
            var result = new List<Standing>();
            try
            {
                var players = PlayerObjects();
                players.Sort(delegate (object a, object b)
                {
                    int sa = GameReflect.Get<int>(a, "mScore", 0);
                    int sb = GameReflect.Get<int>(b, "mScore", 0);
                    // The operands are compared in reverse to sort by score, highest first.
                    // Players with equal scores may come out in any order.
                    return sb.CompareTo(sa);
                });

                for (int i = 0; i < players.Count; i++)
                {
                    Standing row;
                    if (FromPlayer(players[i], i + 1, out row)) result.Add(row);
                }
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.FromPlayerTable", ex); }
            return result;
        }

        private static bool FromPlayer(object player, int rank, out Standing row)
        {
            row = new Standing();
            // Returns false for null or a nameless player, so callers add only named rows.
            if (player == null) return false;

            string name = GameReflect.Get<string>(player, "mDisplayedName", "");
            if (string.IsNullOrEmpty(name)) return false;

            // mReachedPyramidIndex counts from zero, so one is added before showing it. A player
            // without an index reads -1 here and gets no level.
            int index = GameReflect.Get<int>(player, "mReachedPyramidIndex", -1);

            row.Rank = rank;
            row.Name = name;
            row.Score = GameReflect.Get<int>(player, "mScore", 0).ToString();
            // An index of 4 reads as question 5; -1 gives no level.
            row.Level = index >= 0 ? Loc.Format(Str.QuestionNumber, index + 1) : "";
            row.IsLocal = GameReflect.Get<bool>(player, "mLocalPlayer", false);
            row.IsOut = GameReflect.Get<bool>(player, "mLost", false);
            return true;
        }

        /// <summary>Every player object the lobby knows about, in no particular order.</summary>
        public static List<object> PlayerObjects()
        {
            var result = new List<object>();
            try
            {
                var lobby = Lobby;
                var table = GameReflect.GetMember(lobby, "mOnlinePlayers") as IDictionary;
                if (table == null) return result;

                foreach (DictionaryEntry entry in table)
                    if (entry.Value != null) result.Add(entry.Value);
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.PlayerObjects", ex); }
            return result;
        }

        /// <summary>
        /// Describes the pyramid palier sent as a string. Text that is not a number is returned
        /// as it is; a level of zero is dropped rather than reported.
        /// </summary>
        private static string DescribeLevel(string palier)
        {
            if (string.IsNullOrEmpty(palier)) return "";

            string trimmed = palier.Trim();
            for (int i = 0; i < trimmed.Length; i++)
                if (!char.IsDigit(trimmed[i])) return trimmed;

            // All zeros, such as "0" or "00", means no level was reached, so nothing is said.
            if (trimmed.TrimStart('0').Length == 0) return "";
            // The digit text is passed unchanged, so "07" reads with its leading zero.
            return Loc.Format(Str.QuestionNumber, trimmed);
        }

        private static int PlayerTableCount()
        {
            try
            {
                var table = GameReflect.GetMember(Lobby, "mOnlinePlayers") as IDictionary;
                // -1 means no table, to tell it apart from an empty table's 0.
                return table != null ? table.Count : -1;
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.PlayerTableCount", ex); return -1; }
        }

        private static int CountEliminated()
        {
            try
            {
                var table = GameReflect.GetMember(Lobby, "mOnlinePlayers") as IDictionary;
                if (table == null) return -1;

                int eliminated = 0;
                bool saw = false;
                foreach (DictionaryEntry entry in table)
                {
                    // Only the fallback for when the match object has no count to give.
                    var lost = GameReflect.GetMember(entry.Value, "mLost");
                    // Only entries with a readable boolean are counted. If none have one, the
                    // count is -1 and not 0.
                    if (lost is bool)
                    {
                        saw = true;
                        if ((bool)lost) eliminated++;
                    }
                }
                return saw ? eliminated : -1;
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.CountEliminated", ex); return -1; }
        }

        private static string EliminationSummary(int eliminated, int remaining)
        {
            // Join adds the full stop between the two halves.
            return MenuHelper.Join(Loc.Format(Str.Eliminated, eliminated), Loc.Format(Str.Remaining, remaining));
        }

        private static int ParseRank(string text, int fallback)
        {
            if (string.IsNullOrEmpty(text)) return fallback;

            // Takes the first run of digits, so a caption such as "3." reads as 3.
            int value = 0;
            bool saw = false;
            for (int i = 0; i < text.Length; i++)
            {
                // A long run of digits can overflow int; the value is not checked.
                if (char.IsDigit(text[i])) { value = value * 10 + (text[i] - '0'); saw = true; }
                else if (saw) break;
            }
            // Text with no digits at all falls back, for example a blank or a dash.
            return saw ? value : fallback;
        }

        /// <summary>Called once per rendered frame while an online match may be running.</summary>
        public static void Tick()
        {
            try
            {
                if (Game == null)
                {
                    // The match is gone, so state is reset once, which lets the next match
                    // announce from scratch.
                    if (lastState.Length > 0) Reset();
                    return;
                }

                // The state change is checked first, so a match start is spoken before any outcome
                // in the same frame.
                WatchState();
                WatchSuddenDeath();
                WatchOutcome();
            }
            catch (Exception ex) { Log.Exception("OnlineFlow.Tick", ex); }
        }

        /// <summary>Forgets last read state. Called when a new match or scene starts.</summary>
        public static void Reset()
        {
            lastState = "";
            // The announcement flags are all cleared together, so every per-match cue can fire
            // once again.
            lastLost = false;
            lastWon = false;
            lastGameFinished = false;
            suddenDeathAnnounced = false;
            disconnectAnnounced = false;
            spectatingAnnounced = false;
            lastEliminated = -1;
            lastEliminatedAt = float.NegativeInfinity;
            summaryFrame = -1;
        }

        // The outcome events are announced once per match here, rather than from whatever panel
        // happens to be mounted.
        private static bool lastLost;
        private static bool lastWon;
        private static bool lastGameFinished;
        private static bool suddenDeathAnnounced;
        private static bool disconnectAnnounced;
        private static bool spectatingAnnounced;

        private static void WatchState()
        {
            var state = State;
            // The state string is compared each tick and only a change goes on.
            if (state == lastState) return;

            var previous = lastState;
            lastState = state;

            // The first state read after a reset is only recorded, so joining mid-match announces
            // nothing.
            if (previous.Length == 0) return;

            // Spoken as an event rather than read off the screen.
            if (state == "INTRO") Speech.Say(Loc.Get(Str.MatchStarting), SpeechPriority.High);
            else if (state == "SCORE" || state == "GAME_OVER") Speech.Say(Loc.Get(Str.FinalStandings), SpeechPriority.High);
        }

        private static void WatchSuddenDeath()
        {
            if (!SuddenDeath) return;
            AnnounceSuddenDeath();
        }

        private static void WatchOutcome()
        {
            bool lost = Lost;
            // Spoken only on the false to true edge, so a lost player hears it once and not every
            // frame.
            if (lost && !lastLost)
            {
                // The rank is the one figure the player wants once they are out.
                Speech.Say(MenuHelper.Join(Loc.Get(Str.YouAreOut), RankSummaryOnce()), SpeechPriority.High);
                AnnounceSpectating();
            }
            lastLost = lost;

            bool won = Won;
            bool wonNow = won && !lastWon;
            if (wonNow)
                Speech.Say(MenuHelper.Join(Loc.Get(Str.YouWon), RankSummaryOnce()), SpeechPriority.High);
            lastWon = won;

            bool finished = Finished;
            if (finished && !lastGameFinished)
            {
                // A win has been announced when it came, in this frame or an earlier one, so it
                // is not announced a second time just because the match then reports itself finished.
                string head = won ? "" : Loc.Get(Str.MatchOver);
                Speech.Say(MenuHelper.Join(head, RankSummaryOnce()), SpeechPriority.High);
            }
            lastGameFinished = finished;
        }

        /// <summary>
        /// The rank summary, but only on the first request in a given frame. Later requests in
        /// the same frame get an empty string, so announcements made together do not repeat it.
        /// </summary>
        public static string RankSummaryOnce()
        {
            int frame;
            try { frame = Time.frameCount; }
            catch { frame = -1; }

            // A frame of -1 means the time could not be read, so the summary is never suppressed
            // then.
            if (frame >= 0 && frame == summaryFrame) return "";
            summaryFrame = frame;

            return RankSummary();
        }

        /// <summary>The "sudden death" cue on its own, for screens that already speak the outcome.</summary>
        public static void AnnounceSuddenDeath()
        {
            if (suddenDeathAnnounced) return;
            // The flag is set before speaking, so a failure while speaking cannot bring on a
            // repeat.
            suddenDeathAnnounced = true;

            Speech.Say(Loc.Get(Str.SuddenDeath), SpeechPriority.High);
        }

        /// <summary>Tells the player they are watching rather than playing. This is the whole of what they can do.</summary>
        public static void AnnounceSpectating()
        {
            if (spectatingAnnounced) return;
            spectatingAnnounced = true;
            Speech.Say(Loc.Get(Str.Spectating), SpeechPriority.Normal);
        }

        /// <summary>Someone left. Only announced when it happens, not on every tick while they are gone.</summary>
        public static void AnnounceDisconnected()
        {
            if (disconnectAnnounced) return;
            disconnectAnnounced = true;
            Speech.Say(Loc.Get(Str.OnlineDisconnected), SpeechPriority.High);
        }

        /// <summary>
        /// Announces how many players have gone out, at most once per count.
        /// </summary>
        public static void AnnounceEliminations(int eliminated)
        {
            // A negative count means unreadable, and the same count as last time is ignored.
            if (eliminated < 0 || eliminated == lastEliminated) return;

            // A count held for a few seconds keeps the same figure from being restated, without
            // holding back a genuinely new one.
            float now;
            try { now = Time.realtimeSinceStartup; }
            catch { now = 0f; }
            // A new count within four seconds of the last one is dropped, not queued, and it is
            // not stored; it will pass on a later call after the cooldown.
            if (now - lastEliminatedAt < EliminationCooldownSeconds) return;

            lastEliminated = eliminated;
            lastEliminatedAt = now;

            // A count of zero is stored, so it is not repeated, but it is not spoken.
            if (eliminated == 0) return;

            int remaining = StillPlaying;
            // With no remaining count, only the number out is said.
            if (remaining < 0)
            {
                Speech.Say(Loc.Format(Str.Eliminated, eliminated), SpeechPriority.Low);
                return;
            }

            Speech.Say(EliminationSummary(eliminated, remaining), SpeechPriority.Low);
        }
    }
}
