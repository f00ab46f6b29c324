/*
 * Presents the online match standings as a list the player can walk, and keeps it in step with the
 * game's own score table. The game, or the S key through OnlineFacts.Handle, calls OpenOrRefresh,
 * RefreshFromGame, OnGameMoved and CloseFromGame. Each of these stores the UI controller it is
 * given when that is not null, and once the screen is on ScreenStack each one refreshes the list,
 * moves the cursor or closes it. Rebuild turns OnlineFlow.Standings into rows whose Tag is the
 * player's name and whose GameIndex is the roster position, and OnGameMoved matches the game's
 * highlight against both. OnlineFacts adds keys for lobby facts, rank and the standings
 * themselves.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // Everyone in the online game together. Reads the game's own room roster and deals the
    // names out one at a time.
    public sealed class OnlineStandingsScreen : AccessScreen
    {
        /// <summary>
        /// The only instance. OnlineFacts.Handle compares the top screen against it by reference.
        /// </summary>
        public static readonly OnlineStandingsScreen Instance = new OnlineStandingsScreen();

        // Refreshed from a method the game calls every frame, so at most this often.
        private const float RefreshCooldownSeconds = 0.5f;

        /// <summary>
        /// Last non-null UI controller handed in by the game. A null argument leaves the earlier
        /// one in place, and only OnReset clears it.
        /// </summary>
        private object controller;
        /// <summary>
        /// Starts at negative infinity so the first RefreshFromGame after a reset always passes the
        /// cooldown check.
        /// </summary>
        private float lastRefreshAt = float.NegativeInfinity;
        /// <summary>
        /// Row of the local player found by the last Rebuild, or -1 when no standing is local.
        /// DefaultStartIndex starts the cursor there.
        /// </summary>
        private int localIndex = -1;

        private OnlineStandingsScreen()
        {
        }

        public override string Name
        {
            get { return Loc.Get(Str.OnlineStandings); }
        }

        public override bool StillValid
        {
            get { return OnlineFlow.Active; }
        }

        // Leaves the cursor to the game while its own score table is showing.
        public override bool OwnsCursor
        {
            // OwnsCursor and ClosesOnBack both turn false together whenever GameTableShowing is
            // true.
            get { return !GameTableShowing(); }
        }

        public override bool ClosesOnBack
        {
            get { return !GameTableShowing(); }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Up and down walk the standings. Home and End jump to first and last";
                yield return "S opens and closes the standings. U your own rank and how many are left";
            }
        }

        private static bool GameTableShowing()
        {
            // Asks the gameplay controller, not the stored controller field, whether its score
            // table is up. The third argument, false, is the fallback result.
            return GameReflect.InvokeResult<bool>(Gameplay.Controller, "OnlineScoreActive", false);
        }

        // Called by the game when it shows the standings itself, and by the S key.
        public void OpenOrRefresh(object uiController)
        {
            // Null keeps the controller from an earlier call rather than wiping it.
            if (uiController != null)
            {
                controller = uiController;
            }

            // Already open: rebuild in place instead of pushing the screen a second time.
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }

            OnlineFlow.LogSnapshot("standings");
            ScreenStack.Push(this, -1);
        }

        public void Toggle()
        {
            // Closing works whether or not a session is active. Only opening needs
            // OnlineFlow.Active, and otherwise NoLobbyInfo is spoken.
            if (ScreenStack.IsOpen(this))
            {
                ScreenStack.Close(this, true);
                return;
            }

            if (!OnlineFlow.Active)
            {
                Speech.Say(Loc.Get(Str.NoLobbyInfo), SpeechPriority.High);
                return;
            }

            // Gameplay.Controller may be null here, in which case OpenOrRefresh keeps whatever
            // controller was stored before.
            OpenOrRefresh(Gameplay.Controller);
        }

        public void CloseFromGame()
        {
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            ScreenStack.Close(this, false);
        }

        // Rate limited: this runs off a method the game calls every frame.
        public void RefreshFromGame(object uiController)
        {
            if (uiController != null)
            {
                controller = uiController;
            }

            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            float now;

            try
            {
                now = Time.realtimeSinceStartup;
            }
            catch
            {
                now = 0f;
            }

            // Example: a refresh at 10.2 s followed by a call at 10.5 s gives 0.3 < 0.5, so the
            // call is skipped. At 10.8 s the gap is 0.6, so Refresh runs and lastRefreshAt becomes
            // 10.8.
            if (now - lastRefreshAt < RefreshCooldownSeconds)
            {
                return;
            }

            lastRefreshAt = now;
            Refresh(false);
        }

        public void OnGameMoved(object uiController)
        {
            if (uiController != null)
            {
                controller = uiController;
            }

            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            // Refreshes first, subject to the cooldown, so Items reflects the roster before the
            // highlight position is checked against Items.Count.
            RefreshFromGame(uiController);

            // The position the game is highlighting is preferred; the highlighted player's
            // name is the fallback.
            int highlighted = GameReflect.Get(controller, "mOnlineScoreHighlightPosition", -1);

            // A position of -1, the fallback passed to Get, or one at or past Items.Count falls
            // through to matching by name.
            if (highlighted >= 0 && highlighted < Items.Count)
            {
                FollowGameIndex(highlighted, true);
                return;
            }

            object current = GameReflect.InvokeResult<object>(controller, "GetCurrentHilightedPlayer", null);
            string name = GameReflect.Get<string>(current, "mDisplayedName", "");

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // Compares against each row's Tag, which Rebuild sets to the standing's Name. The
            // comparison is ordinal, so case must match exactly, and when names repeat the first
            // row wins.
            for (int i = 0; i < Items.Count; i++)
            {
                if (string.Equals(Items[i].Tag as string, name, StringComparison.Ordinal))
                {
                    FollowGameIndex(Items[i].GameIndex, true);
                    return;
                }
            }
        }

        public override void Rebuild()
        {
            // localIndex is cleared with the rows so a roster with no local player does not keep a
            // stale row.
            Items.Clear();
            localIndex = -1;

            List<OnlineFlow.Standing> standings = OnlineFlow.Standings();

            for (int i = 0; i < standings.Count; i++)
            {
                OnlineFlow.Standing standing = standings[i];

                if (standing.IsLocal)
                {
                    // If more than one standing is marked local, the last one found is kept.
                    localIndex = i;
                }

                // GameIndex is the roster position i. OnGameMoved and DefaultStartIndex compare it
                // against the game's highlight position.
                Items.Add(new AccessItem
                {
                    Label = OnlineFlow.Describe(standing),
                    Tag = standing.Name,
                    GameIndex = i
                });
            }
        }

        protected override int DefaultStartIndex()
        {
            // Priority is the local player's row, then the game's highlighted position, then row
            // 0. Example: 8 rows, no local player, highlight 3 gives row 3, while a highlight of 9
            // gives row 0.
            if (localIndex >= 0 && localIndex < Items.Count)
            {
                return localIndex;
            }

            int highlighted = GameReflect.Get(controller, "mOnlineScoreHighlightPosition", -1);

            return highlighted >= 0 && highlighted < Items.Count ? highlighted : 0;
        }

        protected override void AnnounceOpen()
        {
            // An empty roster is announced as the screen name plus NoLobbyInfo, with no row
            // description.
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoLobbyInfo)), SpeechPriority.High);
                return;
            }

            Speech.Say(MenuHelper.Join(Name, OnlineFlow.RankSummaryOnce(), DescribeCurrent()), SpeechPriority.High);
        }

        public override void AnnounceContext()
        {
            // Rebuilds before speaking so the context announcement matches the current roster.
            Refresh(false);
            AnnounceOpen();
        }

        // The game's online scores are not local state to put back.
        protected override void ApplySelection(int index)
        {
        }

        protected override void OnReset()
        {
            // Clears the controller, cooldown and local row so the next opening starts from
            // nothing.
            controller = null;
            lastRefreshAt = float.NegativeInfinity;
            localIndex = -1;
        }
    }

    /// <summary>
    /// Static key entry points for online play. Register adds Handle to
    /// AccessRouter.ContextHandlers, and Tick and Reset pass straight through to OnlineFlow.
    /// </summary>
    public static class OnlineFacts
    {
        public static void Register()
        {
            AccessRouter.ContextHandlers.Add(Handle);
        }

        public static void Tick()
        {
            OnlineFlow.Tick();
        }

        public static void Reset()
        {
            OnlineFlow.Reset();
        }

        private static bool Handle(AccessKey key)
        {
            // Keys that are not plain are reported as unhandled by returning false.
            if (!key.Plain)
            {
                return false;
            }

            // Order matters: the standings-on-top S check runs before the typeahead check, so S
            // still closes the standings even when letters would otherwise go to a search.
            AccessScreen top = ScreenStack.Top;

            // S closes the standings from the standings themselves.
            if (key.Code == KeyCode.S && ReferenceEquals(top, OnlineStandingsScreen.Instance))
            {
                OnlineStandingsScreen.Instance.Toggle();
                return true;
            }

            // Letters go to an open screen that searches by them.
            if (key.IsLetterOrDigit && top != null && top.SupportsTypeahead)
            {
                // Returning false lets the letter reach the open screen's search instead of being
                // taken as O, U or S here.
                return false;
            }

            if (key.Code == KeyCode.O)
            {
                AnnounceLobby();
                return true;
            }

            if (key.Code == KeyCode.U)
            {
                AnnounceRank();
                return true;
            }

            if (key.Code == KeyCode.S)
            {
                OnlineStandingsScreen.Instance.Toggle();
                return true;
            }

            return false;
        }

        public static void AnnounceLobby()
        {
            try
            {
                // Any missing controller or inactive session is answered with NoLobbyInfo straight
                // away.
                object controller = Gameplay.Controller;

                if (controller == null || !OnlineFlow.Active)
                {
                    Speech.Say(Loc.Get(Str.NoLobbyInfo), SpeechPriority.High);
                    return;
                }

                string count = GameReflect.TextField(controller, "mOnlineLobbyPlayerCountText");
                string timer = GameReflect.TextField(controller, "mOnlineLobbyTimerText");

                // The player count is wrapped in the Players format only when it is non-empty. If
                // both the count and the timer give nothing, the rank summary is tried, and then
                // NoLobbyInfo.
                string spoken = MenuHelper.Join(
                    string.IsNullOrEmpty(count) ? "" : Loc.Format(Str.Players, count),
                    MenuHelper.Clean(timer));

                if (string.IsNullOrEmpty(spoken))
                {
                    spoken = OnlineFlow.RankSummary();
                }

                Speech.Say(string.IsNullOrEmpty(spoken) ? Loc.Get(Str.NoLobbyInfo) : spoken, SpeechPriority.High);
            }
            catch (Exception ex)
            {
                // A failure is logged and still answered with NoLobbyInfo, so the key press gets a
                // spoken reply.
                Log.Exception("OnlineFacts.AnnounceLobby", ex);
                Speech.Say(Loc.Get(Str.NoLobbyInfo), SpeechPriority.High);
            }
        }

        public static void AnnounceRank()
        {
            try
            {
                string summary = OnlineFlow.RankSummary();
                // An empty summary is spoken as NoLobbyInfo rather than as silence.
                Speech.Say(string.IsNullOrEmpty(summary) ? Loc.Get(Str.NoLobbyInfo) : summary, SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlineFacts.AnnounceRank", ex);
                Speech.Say(Loc.Get(Str.NoLobbyInfo), SpeechPriority.High);
            }
        }
    }
}
