using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The community leaderboard, opened from the Leaderboard button on the main menu. The reader
    // builds the list the moment it appears and reads the results as they arrive.
    public sealed class LeaderboardScreen : AccessScreen
    {
        public static readonly LeaderboardScreen Instance = new LeaderboardScreen();
        private LeaderboardScreen()
        {
        }

        private object host;

        public override string Name
        {
            get { return Loc.Get(Str.Leaderboard); }
        }

        public override bool StillValid
        {
            get { return GameReflect.IsLive(host); }
        }

        /// <summary>
        /// The reader does not drive the game's cursor here; it follows the game's highlight
        /// instead.
        /// </summary>
        public override bool OwnsCursor
        {
            get { return false; }
        }

        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Up and down walk the places on this page; the game turns the page at either end";
                yield return "Space reads the focused place in full. Escape leaves";
            }
        }

        public void OpenOrRefresh(object menuLeaderboard)
        {
            // A null leaderboard keeps the one already held, so a call without one still refreshes
            // the known screen.
            if (menuLeaderboard != null)
            {
                host = menuLeaderboard;
            }
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }
            ScreenStack.Push(this, -1);
        }

        // The game closed its own leaderboard. Stand down at once.
        public void CloseFromGame()
        {
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            ScreenStack.Close(this, false);
        }

        // Turning the page rebuilds the list at once and reads the new page with the focused place.
        public void OnPageChanged(object menuLeaderboard)
        {
            if (menuLeaderboard != null)
            {
                host = menuLeaderboard;
            }
            if (!ScreenStack.IsOpen(this))
            {
                // A page turn while closed opens the screen, which then announces itself.
                OpenOrRefresh(menuLeaderboard);
                return;
            }
            Refresh(false);
            // Refresh alone is silent and keeps the old row; the cursor goes to the place the
            // game has lit on the new page, which is then read.
            FollowGameIndex(GameReflect.Get<int>(host, "mCurrentHighlight", -1), false);
            AnnounceOpen();
        }

        // The game moved to the entry it has lit (-1 when nothing is).
        public void OnGameMoved(object menuLeaderboard)
        {
            if (menuLeaderboard != null)
            {
                host = menuLeaderboard;
            }
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            // The game's highlight is a position in its player list, matched against each item's
            // GameIndex.
            int index = GameReflect.Get<int>(host, "mCurrentHighlight", -1);
            if (index < 0)
            {
                return;
            }
            FollowGameIndex(index, true);
        }

        /// <summary>
        /// Said whether or not the screen is open, so a failure is heard even before the list
        /// shows.
        /// </summary>
        public void OnLoadFailed(object menuLeaderboard)
        {
            if (menuLeaderboard != null)
            {
                host = menuLeaderboard;
            }
            Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.LeaderboardFailed)), SpeechPriority.High);
        }

        // Each player card carries the place, the score and the name, plus whether the place is
        // this player's own.
        public override void Rebuild()
        {
            Items.Clear();
            if (host == null)
            {
                return;
            }
            IList players = GameReflect.GetList(host, "mAllPlayer");
            if (players == null)
            {
                return;
            }
            for (int i = 0; i < players.Count; i++)
            {
                object player = players[i];
                // Empty slots and nameless players are skipped, but GameIndex still keeps the
                // game's position.
                if (player == null)
                {
                    continue;
                }
                object values = GameReflect.GetMember(player, "mLeaderBoardScore");
                string name = GameReflect.TextField(player, "Name");
                if (string.IsNullOrEmpty(name))
                {
                    // The card's text is read first, the score record's fields after it.
                    name = GameReflect.Get<string>(values, "Pseudo", "");
                }
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }
                string place = GameReflect.TextField(player, "Rank");
                if (string.IsNullOrEmpty(place))
                {
                    int number = GameReflect.Get<int>(values, "Position", -1);
                    // A missing position (-1) leaves the place empty, and the label is then the
                    // name alone.
                    place = number >= 0 ? number.ToString() : "";
                }
                string score = GameReflect.TextField(player, "Score");
                if (string.IsNullOrEmpty(score))
                {
                    int number = GameReflect.Get<int>(values, "Score", -1);
                    score = number >= 0 ? number.ToString() : "";
                }
                Items.Add(new AccessItem
                {
                    Label = string.IsNullOrEmpty(place) ? name : place + ". " + name,
                    Value = score,
                    Status = IsLocalPlace(place) ? Loc.Get(Str.ThatsYou) : "",
                    Tag = name,
                    GameIndex = i,
                });
            }
        }

        // This player's own place, for the small tag announced next to the name.
        private bool IsLocalPlace(string place)
        {
            // No known own place (0 or below) means no place is marked as this player's.
            int own = GameReflect.Get<int>(host, "mCurrentRank", -1);
            if (own <= 0 || string.IsNullOrEmpty(place))
            {
                return false;
            }
            int number;
            // Only the digits are compared, so "3." or "#3" match a rank of 3.
            return int.TryParse(new string(Array.FindAll(place.ToCharArray(), char.IsDigit)), out number) && number == own;
        }

        protected override int DefaultStartIndex()
        {
            int highlight = GameReflect.Get<int>(host, "mCurrentHighlight", -1);
            // The highlight is a position in the game's player list, found through each entry's
            // GameIndex; when no entry has it, the first entry.
            int index = Items.FindIndex(item => item.GameIndex == highlight);
            if (index >= 0)
            {
                return index;
            }
            return 0;
        }

        protected override void AnnounceOpen()
        {
            // Loading, then failure, then an empty list are checked in that order, so a list from
            // an earlier load is not read while a new one is coming.
            if (Loading())
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.LeaderboardLoading)), SpeechPriority.High);
                return;
            }
            if (GameReflect.Get<bool>(host, "mFailtoLoad", false))
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.LeaderboardFailed)), SpeechPriority.High);
                return;
            }
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.High);
                return;
            }
            Speech.Say(MenuHelper.Join(Name, PageRange(), YourPlace(), DescribeCurrent()), SpeechPriority.High);
        }

        public override void AnnounceContext()
        {
            Refresh(false);
            AnnounceOpen();
        }

        // Still loading: the game's waiting flag is up.
        private bool Loading()
        {
            return GameReflect.Get<bool>(host, "mLoading", false);
        }

        // The places shown on this page.
        private string PageRange()
        {
            int first = GameReflect.Get<int>(host, "mFirstNumber", -1);
            int last = GameReflect.Get<int>(host, "mLastNumber", -1);
            // Either bound missing or the range reversed: the range is left out of the opening
            // line.
            if (first < 0 || last < 0 || last < first)
            {
                return "";
            }
            return Loc.Format(Str.LeaderboardRange, first, last);
        }

        // This player's place whatever page they are seeing, so they already know where they stand
        // when the list comes up.
        private string YourPlace()
        {
            // Zero or below means no known place and adds nothing to the line.
            int place = GameReflect.Get<int>(host, "mCurrentRank", -1);
            if (place <= 0)
            {
                return "";
            }
            return Loc.Format(Str.YourPlace, place);
        }

        protected override void ApplySelection(int index)
        {
        }

        protected override void OnReset()
        {
            host = null;
        }
    }
}
