using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace VI_Millionaire
{
    // The online waiting lobby, shown while a game against others gathers its players.
    //
    // The reader holds a short list of its own -- the player count, the time left and the local
    // player's name -- read from the lobby's own text, and announces arrivals and the last seconds
    // of the countdown. Nothing is pushed into the game.
    public sealed class OnlineLobbyScreen : AccessScreen
    {
        /// <summary>
        /// Minimum seconds between player-count announcements, e.g. counts at 1.0 s and 2.5 s: only
        /// the first is spoken.
        /// </summary>
        private const float AnnounceCooldownSeconds = 3f;

        public static readonly OnlineLobbyScreen Instance = new OnlineLobbyScreen();

        private OnlineLobbyScreen()
        {
        }

        private object controller;
        private int lastAnnouncedCount = -1;
        /// <summary>
        /// Negative infinity lets the first count be spoken at once.
        /// </summary>
        private float lastAnnouncedAt = float.NegativeInfinity;
        /// <summary>
        /// The last countdown second spoken; -1 means none yet.
        /// </summary>
        private int lastAnnouncedSecond = -1;
        // What the panel showed on the last pass, so a pass that changed nothing does nothing.
        private string lastCountText = "";
        private string lastTimerText = "";

        public override string Name
        {
            get { return Loc.Get(Str.LobbyStatus); }
        }

        public override bool StillValid
        {
            get
            {
                if (!GameReflect.Alive(controller) || !OnlineFlow.Active)
                {
                    return false;
                }
                string state = OnlineFlow.State;
                // No reported state reads as still waiting, as does IDLE, the lobby's state while
                // it is being set up.
                return state.Length == 0 || state == "IDLE" || state == "LOBBY";
            }
        }

        public override bool OwnsCursor
        {
            get { return true; }
        }

        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Up and down read how many players have joined and how long is left";
                yield return "O repeats the lobby status at any time. Escape leaves the lobby";
            }
        }

        public void OpenOrRefresh(object uiController)
        {
            controller = uiController;
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }
            // The online state is logged once on opening, not on refreshes.
            OnlineFlow.LogSnapshot("lobby");
            ScreenStack.Push(this, -1);
        }

        public void CloseFromGame()
        {
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            ScreenStack.Close(this, false);
        }

        // A new player count is read into the list at once, and announced quietly unless it
        // repeats the last one or comes within the cooldown of it.
        public void OnPlayerCountChanged(object uiController, int count)
        {
            controller = uiController;
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
            }
            // A count equal to the last one spoken is dropped, even after the cooldown.
            if (count == lastAnnouncedCount)
            {
                return;
            }
            float now;
            try
            {
                now = UnityEngine.Time.realtimeSinceStartup;
            }
            catch
            {
                // A failed clock read gives 0, so the cooldown is measured from the start.
                now = 0f;
            }
            if (now - lastAnnouncedAt < AnnounceCooldownSeconds)
            {
                // A count inside the cooldown is dropped, not queued, and the remembered count is
                // kept, so a later equal count is still spoken.
                return;
            }
            lastAnnouncedCount = count;
            lastAnnouncedAt = now;
            Speech.Say(Loc.Format(Str.PlayersJoined, count), SpeechPriority.Low);
        }

        // The seconds of the countdown that are announced as the timer reaches them.
        private static readonly int[] CountdownThresholds = new int[] { 10, 5, 4, 3, 2, 1 };

        // Each threshold is announced once; a timer that moves back up starts over.
        private void OnTimerChanged(object uiController, int seconds)
        {
            controller = uiController;
            // An unreadable timer resets the memory, so the next countdown is heard from the
            // start.
            if (seconds < 0)
            {
                lastAnnouncedSecond = -1;
                return;
            }
            // A higher time than the last one spoken means the timer restarted, e.g. 3 then 30:
            // the thresholds are heard again.
            if (seconds > lastAnnouncedSecond && lastAnnouncedSecond >= 0)
            {
                lastAnnouncedSecond = -1;
            }
            for (int i = 0; i < CountdownThresholds.Length; i++)
            {
                int threshold = CountdownThresholds[i];
                // Only exact threshold seconds are spoken; a pass skipping from 6 to 4 says
                // nothing for 5.
                if (seconds != threshold)
                {
                    continue;
                }
                if (lastAnnouncedSecond == threshold)
                {
                    return;
                }
                lastAnnouncedSecond = threshold;
                Speech.Say(Loc.Format(Str.TimeRemaining, threshold), SpeechPriority.Low);
                return;
            }
        }

        // Reads the panel's own text and acts only when it changed.
        public override void Tick()
        {
            if (controller == null)
            {
                return;
            }
            string count = GameReflect.TextField(controller, "mOnlineLobbyPlayerCountText");
            string timer = GameReflect.TextField(controller, "mOnlineLobbyTimerText");
            // Both texts unchanged: no rebuild and no timer check this pass.
            if (count == lastCountText && timer == lastTimerText)
            {
                return;
            }
            lastCountText = count;
            lastTimerText = timer;
            Refresh(false);
            // An unreadable timer text gives -1 here, which resets the countdown memory.
            OnTimerChanged(controller, ParseSeconds(timer));
        }

        // The timer text starts "MM:SS". Digits and a colon, nothing fancier.
        private static int ParseSeconds(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return -1;
            }
            int minutes = 0;
            int value = 0;
            bool sawColon = false;
            bool sawDigit = false;
            for (int i = 0; i < text.Length; i++)
            {
                char ch = text[i];
                if (char.IsDigit(ch))
                {
                    value = value * 10 + (ch - '0');
                    sawDigit = true;
                }
                else if (ch == ':' && sawDigit && !sawColon)
                {
                    minutes = value;
                    value = 0;
                    sawColon = true;
                }
                else if (sawDigit)
                {
                    break;
                }
            }
            if (!sawDigit)
            {
                return -1;
            }
            // No colon reads the digits as seconds alone, e.g. "45" gives 45.
            return minutes * 60 + value;
        }

        // The count, the timer and the local player's name; the player cards themselves are not
        // entries.
        public override void Rebuild()
        {
            Items.Clear();
            if (controller == null)
            {
                return;
            }
            string countText = GameReflect.TextField(controller, "mOnlineLobbyPlayerCountText");
            if (!string.IsNullOrEmpty(countText))
            {
                // GameIndex here only names the fixed slot of each line; nothing in the game is
                // driven by it.
                Items.Add(new AccessItem { Label = Loc.Format(Str.Players, countText), Tag = "players", GameIndex = 0 });
            }
            string timerText = GameReflect.TextField(controller, "mOnlineLobbyTimerText");
            if (!string.IsNullOrEmpty(timerText))
            {
                Items.Add(new AccessItem { Label = MenuHelper.Clean(timerText), Tag = "timer", GameIndex = 1 });
            }
            string name = LocalName();
            if (!string.IsNullOrEmpty(name))
            {
                Items.Add(new AccessItem { Label = Loc.Format(Str.YourName, name), Tag = "name", GameIndex = 2 });
            }
        }

        // The lobby's nickname, else the name of the player object marked as local.
        private static string LocalName()
        {
            string nick = GameReflect.Get<string>(OnlineFlow.Lobby, "mNickName", "");
            if (!string.IsNullOrEmpty(nick))
            {
                return nick;
            }
            // The nickname is preferred; the player objects are only searched when it is empty.
            System.Collections.Generic.List<object> players = OnlineFlow.PlayerObjects();
            for (int i = 0; i < players.Count; i++)
            {
                if (GameReflect.Get<bool>(players[i], "mLocalPlayer", false))
                {
                    return GameReflect.Get<string>(players[i], "mDisplayedName", "");
                }
            }
            return "";
        }

        // Everything at once on opening ("Lobby, waiting for players. 2 players. ..."), so nothing
        // is left to discover.
        protected override void AnnounceOpen()
        {
            StringBuilder line = new StringBuilder();
            line.Append(MenuHelper.Join(Name, Loc.Get(Str.WaitingForPlayers)));
            for (int i = 0; i < Items.Count; i++)
            {
                // Every listed line follows the opening, so an empty list still gives the name and
                // the waiting line.
                line.Append(". ").Append(Items[i].Label);
            }
            Speech.Say(line.ToString(), SpeechPriority.High);
        }

        public override void AnnounceContext()
        {
            Refresh(false);
            AnnounceOpen();
        }

        protected override void ApplySelection(int index)
        {
        }

        // Again per lobby visit.
        protected override void OnReset()
        {
            controller = null;
            // Cleared per visit so the first count and countdown of the next lobby are always
            // spoken.
            lastAnnouncedCount = -1;
            lastAnnouncedAt = float.NegativeInfinity;
            lastAnnouncedSecond = -1;
            lastCountText = "";
            lastTimerText = "";
        }
    }
}
