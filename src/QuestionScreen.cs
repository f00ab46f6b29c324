using System;
using System.Collections.Generic;
using System.Text;

namespace VI_Millionaire {
    /// <summary>
    /// The current question and its four answers.
    ///
    /// Walking the list with the arrows moves the game's own highlight through <c>SetHighlightedAnswer</c>,
    /// so the card the audience sees travels with the player.
    /// </summary>
    public sealed class QuestionScreen : AccessScreen {
        private QuestionScreen() { }

        /// <summary>
        /// The heading for a question: the screen's name while the stored question text matches,
        /// otherwise the number the game currently reports.
        /// </summary>
        private string Heading(string question) {
            // With no stored question text there is nothing to compare against, so the screen name
            // is used.
            if (string.IsNullOrEmpty(GameState.QuestionText)) return Name;
            // Ordinal comparison: any difference in case or character between the live text and
            // the stored text counts as a different question, and then the number is asked of the
            // game directly.
            if (string.Equals(question, GameState.QuestionText, StringComparison.Ordinal)) return Name;
            int number = Gameplay.QuestionNumber();
            return number > 0 ? Loc.Format(Str.QuestionNumber, number) : Loc.Get(Str.Question);
        }

        /// <summary>The question and all its answers, in one go. The audience is watching something; this is the player's way of catching up.</summary>
        public void AnnounceBoard() {
            string question = Gameplay.QuestionText();
            // The stored text covers moments when the game's live question text is empty.
            if (string.IsNullOrEmpty(question)) question = GameState.QuestionText;
            if (string.IsNullOrEmpty(question)) { Speech.Say(Loc.Get(Str.NoQuestion), SpeechPriority.High); return; }
            var sb = new StringBuilder();
            sb.Append(MenuHelper.Join(Heading(question), question));
            // When answers are not read automatically, only the question and any removal summary
            // are spoken.
            if (AccessSettings.AutoReadAnswers) foreach (AccessItem item in Items) sb.Append(". ").Append(item.Label);
            string removed = GameState.DescribeRemoved();
            if (!string.IsNullOrEmpty(removed)) sb.Append(". ").Append(removed);
            Speech.Say(sb.ToString(), SpeechPriority.High);
        }

        /// <summary>QUESTION with the number, e.g. "QUESTION 5" in English, "Frage 5" in German.</summary>
        public override string Name => GameState.QuestionNumber > 0
            ? Loc.Format(Str.QuestionNumber, GameState.QuestionNumber)
            : Loc.Get(Str.Question);

        public override bool StillValid => Gameplay.InGame;

        public override bool SupportsTypeahead => false;

        /// <summary>The cursor while answering. Once the answer is locked in, keys belong to the screens the game is now showing.</summary>
        public override bool OwnsCursor => !Gameplay.AnswerLockedIn();

        /// <summary>The answers are walked as one vertical list; left and right step it too.</summary>
        public override bool HorizontalNavigation => false;

        /// <summary>
        /// Both directions just step the list. With HorizontalNavigation false, left and right land
        /// here and behave like up and down.
        /// </summary>
        protected override bool AdjustCurrent(int direction) {
            if (direction < 0) MovePrevious(); else MoveNext();
            return true;
        }

        public override bool ClosesOnBack => false;

        public override IEnumerable<string> ExtraKeyHelp {
            get {
                yield return "R repeats the question and every answer. Space reads the focused answer again";
                if (OnlineFlow.Active) {
                    yield return "L the prize ladder. S the standings. U your rank and how many are left";
                    yield break;
                }
                yield return "L the prize ladder. J the lifelines. P the audience vote";
            }
        }

        /// <summary>Opens the question's menu afresh for each new question, even when it is already open.</summary>
        public void OpenOrRefresh() {
            // Both ways start with -1, which leaves the start to DefaultStartIndex and reads the
            // board. Push alone would keep the cursor when the screen is already on top.
            if (ScreenStack.Top == this) Open(-1); else ScreenStack.Push(this, -1);
        }

        public override void Rebuild() {
            Items.Clear();
            foreach (Gameplay.AnswerSlot slot in Gameplay.Answers()) {
                if (!slot.Visible) continue;
                Items.Add(new AccessItem { Label = Gameplay.DescribeAnswer(slot), Tag = slot.Letter, GameIndex = slot.Index });
            }
        }

        /// <summary>Whatever the game has highlighted, otherwise the first answer on offer.</summary>
        protected override int DefaultStartIndex() {
            int highlighted = Gameplay.HighlightedAnswer();
            // The game's highlight is matched by GameIndex, not by position, because hidden
            // answers are skipped in Items. A highlight on a hidden answer or none falls back to
            // the first visible one.
            for (int i = 0; i < Items.Count; i++) if (Items[i].GameIndex == highlighted) return i;
            return 0;
        }

        protected override void AnnounceOpen() => AnnounceBoard();

        /// <summary>The thing at the cursor. Enter over an answer is handled where the menu is driven.</summary>
        protected override bool ActivateCurrent() => false;

        /// <summary>Moves the game's own highlight onto the answer at the cursor.</summary>
        protected override void ApplySelection(int index) {
            AccessItem item = Current;
            if (item == null) return;
            Gameplay.SetHighlightedAnswer(item.GameIndex);
        }

        /// <summary>Full description of the answer at the cursor, for Space.</summary>
        public override void DescribeInFull() {
            AccessItem item = Current;
            if (item == null) Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.Normal);
            else Speech.Say(MenuHelper.Join(item.Label, MenuHelper.FormatPosition(SelectedIndex, Count)), SpeechPriority.High);
        }

        /// <summary>Reads the question and every answer (R).</summary>
        public override void AnnounceContext() => AnnounceBoard();

        /// <summary>
        /// Keeps the reader on the answer the game is highlighting. If that answer is no longer on offer,
        /// its letter is announced as unavailable.
        /// </summary>
        public void FollowGameHighlight(bool announce = true) {
            int highlighted = Gameplay.HighlightedAnswer();
            // A negative index means the game highlights nothing, and no announcement is made.
            if (highlighted < 0) return;
            for (int i = 0; i < Items.Count; i++) {
                if (Items[i].GameIndex != highlighted) continue;
                // Returning when the cursor already matches stops a repeated game event from
                // speaking the same answer again.
                if (i == SelectedIndex) return;
                SelectedIndex = i;
                if (announce) AnnounceCurrent(SpeechPriority.Normal);
                return;
            }
            // The highlight sits on a slot missing from Items, meaning that answer is hidden.
            if (announce) AnnounceUnavailableSlot(highlighted);
        }

        private void AnnounceUnavailableSlot(int gameIndex) {
            IList<Gameplay.AnswerSlot> slots = Gameplay.Answers();
            // An index past the slot list is ignored rather than read.
            if (gameIndex >= slots.Count) return;
            Speech.Say(MenuHelper.Join(slots[gameIndex].Letter, Loc.Get(Str.Unavailable)), SpeechPriority.High);
        }

        /// <summary>Forgets everything about the previous question.</summary>
        public void StartNewQuestion() { lastVisible.Clear(); candidateVisible.Clear(); candidateStableFrames = 0; GameState.NewQuestion(); }

        protected override void OnReset() { lastVisible.Clear(); candidateVisible.Clear(); candidateStableFrames = 0; }

        /// <remarks>
        /// One sample can be a transition still in progress. Removal is therefore reported only after the
        /// same post-change snapshot survives <see cref="StableFramesRequired"/> samples.
        /// </remarks>
        private const int StableFramesRequired = 12;
        private int candidateStableFrames;
        private readonly List<bool> lastVisible = new List<bool>();
        private readonly List<bool> candidateVisible = new List<bool>();

        /// <summary>
        /// The one place removal is spoken. The board itself is the record: once a changed set of visible
        /// answers has stayed the same long enough, and a 50:50 is pending, the answers that disappeared
        /// are announced together with those that remain.
        /// </summary>
        public void CheckRemovals() {
            // Nothing to compare until the game reports its answer slots, so an empty board leaves
            // the tracked state untouched.
            List<Gameplay.AnswerSlot> slots = Gameplay.Answers();
            if (slots.Count == 0) return;
            // A new slot count (the first sample, or a board rebuilt with a different size) only
            // takes a baseline. Nothing can be reported until the next sample is compared against
            // it.
            if (lastVisible.Count != slots.Count) {
                lastVisible.Clear();
                foreach (Gameplay.AnswerSlot slot in slots) lastVisible.Add(slot.Visible);
                candidateVisible.Clear();
                candidateStableFrames = 0;
                return;
            }
            // Any flicker restarts the count at one. A transition that is still animating
            // therefore never reaches StableFramesRequired samples.
            if (!Matches(candidateVisible, slots)) {
                candidateVisible.Clear();
                foreach (Gameplay.AnswerSlot slot in slots) candidateVisible.Add(slot.Visible);
                candidateStableFrames = 1;
                return;
            }
            // With StableFramesRequired at 12, the first sample of a new snapshot sets the count
            // to 1, and the eleventh repeat brings it to 12. The check below passes on that
            // twelfth matching sample.
            ++candidateStableFrames;
            if (candidateStableFrames < StableFramesRequired) return;
            // A stable board that equals the baseline is the ordinary case of nothing changing. It
            // is checked after the count so this runs once per sample, not once per change.
            if (Matches(lastVisible, slots)) return;
            // A change with no 50:50 pending is absorbed into the baseline without speaking.
            // Otherwise a later 50:50 would report answers that vanished for some other reason.
            if (!GameState.FiftyFiftyPending) {
                for (int i = 0; i < slots.Count; i++) lastVisible[i] = slots[i].Visible;
                return;
            }
            List<string> justRemoved = new List<string>();
            for (int i = 0; i < slots.Count; i++) {
                if (lastVisible[i] && !slots[i].Visible) justRemoved.Add(slots[i].Letter);
                // An answer that reappears is dropped from the removed record, so the record
                // follows the board rather than only ever growing.
                if (!lastVisible[i] && slots[i].Visible) GameState.RemovedAnswers.Remove(slots[i].Letter);
                lastVisible[i] = slots[i].Visible;
            }
            // The pending flag stays set when the settled change only added answers. The 50:50 is
            // still waiting for its removals.
            if (justRemoved.Count == 0) return;
            GameState.FiftyFiftyPending = false;
            foreach (string letter in justRemoved) {
                // The record is checked before adding, so a letter removed twice appears in it
                // only once.
                if (!GameState.RemovedAnswers.Contains(letter)) GameState.RemovedAnswers.Add(letter);
            }
            // Refresh runs before the announcement so the menu already lacks the removed answers
            // when the player moves next.
            Refresh(false);
            AnnounceRemoval(justRemoved, slots);
        }

        /// <summary>True when the tracked snapshot is exactly the live board.</summary>
        private static bool Matches(List<bool> snapshot, List<Gameplay.AnswerSlot> slots) {
            if (snapshot.Count != slots.Count) return false;
            for (int i = 0; i < slots.Count; i++) if (snapshot[i] != slots[i].Visible) return false;
            return true;
        }

        private void AnnounceRemoval(List<string> justRemoved, List<Gameplay.AnswerSlot> slots) {
            var remaining = new StringBuilder();
            foreach (Gameplay.AnswerSlot slot in slots) {
                if (!slot.Visible) continue;
                if (remaining.Length > 0) remaining.Append(", ");
                remaining.Append(Gameplay.DescribeAnswer(slot));
            }
            Speech.Say(MenuHelper.Join(
                Loc.Format(Str.AnswerRemoved, string.Join(", ", justRemoved.ToArray())),
                Loc.Format(Str.AnswersRemaining, remaining.ToString())), SpeechPriority.High);
        }

        public static readonly QuestionScreen Instance = new QuestionScreen();
    }
}
