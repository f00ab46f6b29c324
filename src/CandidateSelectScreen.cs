using UnityEngine;

namespace VI_Millionaire
{
    /// <summary>
    /// The candidate strip. This follows the candidate the game has selected and reads
    /// the identity card the game fills in for them: name, then age, then job, then hobby.
    /// </summary>
    public sealed class CandidateSelectScreen : AccessScreen
    {
        public static readonly CandidateSelectScreen Instance = new CandidateSelectScreen();

        #region State

        // Typed loosely on purpose: the member names are read as strings.
        private object host;

        #endregion

        #region Construction

        private CandidateSelectScreen()
        {
        }

        #endregion

        #region Membership

        public override string Name => "Candidate";

        public override bool StillValid =>
            GameReflect.IsLive(host) && MenuFlow.IsShowingSubStep(host);

        public override bool ClosesOnBack => false;

        public override bool SupportsTypeahead => false;

        public override System.Collections.Generic.IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Left and right move along the candidates";
                yield return "Space or I reads the candidate's age, job and hobby again";
            }
        }

        #endregion

        #region Opening and closing

        public void OpenOrRefresh(object candidateSelect)
        {
            host = candidateSelect;

            if (ScreenStack.IsOpen(this))
            {
                Refresh();
                return;
            }

            // Starts at -1 so the base chooses the start, through DefaultStartIndex where it
            // applies.
            ScreenStack.Push(this, startIndex: -1);
        }

        public void OnInfoUpdated(object candidateSelect)
        {
            host = candidateSelect;

            if (!ScreenStack.IsOpen(this))
            {
                OpenOrRefresh(candidateSelect);
                return;
            }

            // Only speaks when the card's name differs from the current entry, so repeat updates
            // stay quiet.
            AnnounceIfChanged();
        }

        /// <summary>
        /// Watches the selected index and the information card and speaks what changed.
        /// </summary>
        public override void Tick()
        {
            if (host == null)
            {
                return;
            }

            // Index first, so the name is spoken before the card catches up.
            AnnounceIndexChange();
            AnnounceIfChanged();
        }

        private int lastAnnouncedIndex = -1;

        /// <summary>
        /// Speaks the roster's name for the selected candidate as soon as the index moves,
        /// without waiting for the card.
        /// </summary>
        private void AnnounceIndexChange()
        {
            // Once the roster has disagreed with the card, only the card is announced.
            if (!rosterTrusted)
            {
                return;
            }

            int index = CurrentIndex();
            if (index == lastAnnouncedIndex)
            {
                return;
            }

            string name = RosterName(index);
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            // The index is recorded only after a name is found, so an index with no name yet is
            // tried again on the next tick.
            lastAnnouncedIndex = index;
            announcedFromRoster.Add(name);
            Speech.Say(MenuHelper.Join(name, MenuHelper.FormatPosition(index, RosterSize())), SpeechPriority.High);
        }

        /// <summary>
        /// The name of the candidate in a display slot, through the game's own translation lookup.
        /// </summary>
        private string RosterName(int index)
        {
            var shown = GameReflect.GetList(host, "mCandidateShow");
            // Any missing link in the chain from slot to translation gives an empty name, which
            // callers take as nothing to announce.
            if (shown == null || index < 0 || index >= shown.Count)
            {
                return "";
            }

            var wrapper = GameReflect.GetMember(shown[index], "mCandidate");
            if (wrapper == null)
            {
                return "";
            }

            var info = GameReflect.GetMember(wrapper, "mCandidateInfo");
            if (info == null)
            {
                return "";
            }

            var menuDatas = GameReflect.GetMember(host, "mMenuDatas");
            if (menuDatas == null)
            {
                return "";
            }

            return GameReflect.InvokeResult(menuDatas, "GetCandidateTranslation", "", info);
        }

        /// <summary>
        /// Cleared once the roster has disagreed with the card; from then on only the card is read.
        /// </summary>
        private bool rosterTrusted = true;

        /// <summary>
        /// The roster's names announced since the card last matched one, checked against the card on
        /// its next change.
        /// </summary>
        private readonly System.Collections.Generic.List<string> announcedFromRoster = new System.Collections.Generic.List<string>();

        private void AnnounceIfChanged()
        {
            string shown = ShownName();
            if (string.IsNullOrEmpty(shown))
            {
                return;
            }

            var current = Current;
            // The card still shows the entry already read, so there is nothing new to say.
            if (current != null && current.Label == shown)
            {
                return;
            }

            Refresh();
            if (Current == null)
            {
                return;
            }

            // When the roster already announced this candidate, only speak again if it disagreed.
            if (announcedFromRoster.Count > 0)
            {
                // The card can lag behind quick moves: a name the roster already spoke is not read
                // again, and the names up to it are done with.
                int spoken = announcedFromRoster.LastIndexOf(shown);
                if (spoken >= 0)
                {
                    announcedFromRoster.RemoveRange(0, spoken + 1);
                    return;
                }

                // Cleared before comparing, so the check against the roster happens once per
                // roster announcement.
                announcedFromRoster.Clear();

                string fromRoster = RosterName(CurrentIndex());
                // A matching roster name was already spoken, so the card is not read a second
                // time.
                if (string.IsNullOrEmpty(fromRoster) || fromRoster == shown)
                {
                    return;
                }

                // Stays false for the life of this instance; OnReset does not set it back.
                rosterTrusted = false;
                Log.Warn("Candidate roster disagrees with the information card (roster says '" + fromRoster +
                    "' for the current index, card says '" + shown +
                    "'). Falling back to reading the card, which is slower but cannot be wrong.");
            }

            AnnounceCurrent(SpeechPriority.High);
        }

        /// <summary>The name on the information card, which is what the player is looking at.</summary>
        private string ShownName()
        {
            var container = GameReflect.GetMember(host, "mCandidateInfoContainer");
            return container == null ? "" : GameReflect.TextField(container, "mName");
        }

        public override void Rebuild()
        {
            Items.Clear();

            if (host == null)
            {
                return;
            }

            var container = GameReflect.GetMember(host, "mCandidateInfoContainer");
            if (container == null)
            {
                return;
            }

            string name = GameReflect.TextField(container, "mName");
            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Items.Add(new AccessItem
            {
                Label = name,
                Detail = MenuHelper.Join(
                    Describe(container, "mAge", Str.CandidateAge),
                    Describe(container, "mJob", Str.Job),
                    Describe(container, "mHobby", Str.Hobby)),
                Tag = name,
                GameIndex = GameReflect.Get(host, "mCurrentSelected", 0)
            });
        }

        public override string DescribeCurrent()
        {
            var item = Current;
            if (item == null)
            {
                return Loc.Get(Str.NoItems);
            }

            // The name and position only; the age, job and hobby are read in full on request.
            return MenuHelper.Join(item.Label, MenuHelper.FormatPosition(CurrentIndex(), RosterSize()));
        }

        protected override void AnnounceOpen()
        {
            var item = Current;
            if (item == null)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.Normal);
                return;
            }

            Speech.Say(MenuHelper.Join(DescribeCurrent(), item.Detail), SpeechPriority.High);
        }

        public override void DescribeInFull()
        {
            var item = Current;
            if (item == null)
            {
                Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.Normal);
                return;
            }

            Speech.Say(MenuHelper.Join(DescribeCurrent(), item.Detail), SpeechPriority.High);
        }

        protected override void ApplySelection(int index)
        {
            // The game moves its own selection; there is nothing to apply here.
        }

        protected override void OnReset()
        {
            host = null;
            announcedFromRoster.Clear();
            lastAnnouncedIndex = -1;
        }

        #endregion

        #region Game state

        private int CurrentIndex() => GameReflect.Get(host, "mCurrentSelected", 0);

        private int RosterSize()
        {
            // The shown candidates give the count; the strip's length is the fallback.
            var shown = GameReflect.GetList(host, "mCandidateShow");
            // An empty shown list falls back to the strip's length, and with neither the size is
            // 0.
            if (shown != null && shown.Count > 0)
            {
                return shown.Count;
            }

            var strip = GameReflect.GetList(host, "mCDTransform");
            return strip == null ? 0 : strip.Count;
        }

        private static string Describe(object info, string field, Str key)
        {
            string value = GameReflect.TextField(info, field);
            // An empty field gives an empty part, so the joined detail drops that label.
            return string.IsNullOrEmpty(value) ? "" : Loc.Format(key, value);
        }

        #endregion
    }
}
