/*
 * A browsable list of the prize ladder, one item per rung in ascending prize order, kept as a
 * single shared screen on the screen stack. The L key opens it and announces at once. When it
 * opens because the game shows its ladder, the announcement waits DeferSeconds and is dropped if
 * the cursor moves or the lifeline screen opens first. Each item carries the game's own step
 * index, so the unsorted mSteps list can be checked for a marked level. Moving the cursor changes
 * nothing in the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace VI_Millionaire
{
    public sealed class LadderScreen : AccessScreen
    {
        public static readonly LadderScreen Instance = new LadderScreen();

        private LadderScreen() { }

        /// <summary>
        /// Candidate field names for a bool that marks a rung; the first bool found decides, and a
        /// true value adds SafeLevel to the rung's status.
        /// </summary>
        private static readonly string[] SafeLevelFields = new string[]
        {
            "mSafe", "mGuaranteed", "mCheckpoint", "mSecure", "mIsSafe", "mPalier"
        };

        private const float DeferSeconds = 1.5f;

        /// <summary>
        /// Real time at which a deferred announcement is due; 0 means none is pending.
        /// </summary>
        private float deferAnnounceUntil;
        /// <summary>
        /// The cursor position at the time of deferring; if the cursor moves away, the announcement
        /// is cancelled.
        /// </summary>
        private int deferredFrom = -1;

        public override string Name { get { return Loc.Get(Str.PrizeLadder); } }

        public override bool StillValid { get { return Gameplay.InGame; } }

        public override bool OwnsCursor { get { return true; } }

        public override bool SupportsTypeahead { get { return false; } }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Up and down walk the ladder. Home and End jump to the lowest and highest rung";
                yield return "Escape closes the ladder";
            }
        }

        public void Toggle()
        {
            if (ScreenStack.IsOpen(this)) ScreenStack.Close(this, true);
            else OpenAtCurrentRung(true);
        }

        /// <summary>
        /// Pushes the screen with the cursor on the current rung, or on the lowest rung when none
        /// is current. An empty ladder pushes nothing and speaks LadderEmpty only when announce is
        /// set.
        /// </summary>
        public void OpenAtCurrentRung(bool announce = true)
        {
            List<Gameplay.Rung> rungs = Gameplay.Ladder();
            if (rungs.Count == 0) { if (announce) Speech.Say(Loc.Get(Str.LadderEmpty), SpeechPriority.High); return; }

            int current = 0;
            for (int i = 0; i < rungs.Count; i++)
                if (rungs[i].IsCurrent) { current = i; break; }

            deferAnnounceUntil = announce ? 0f : Now() + DeferSeconds;
            deferredFrom = current;
            ScreenStack.Push(this, current);
        }

        /// <summary>
        /// Each tick checks a pending announcement: an open lifeline screen or a moved cursor
        /// cancels it. Otherwise it waits until the due time and speaks the context once.
        /// </summary>
        public override void Tick()
        {
            if (deferAnnounceUntil <= 0f) return;
            if (ScreenStack.IsOpen(LifelineScreen.Instance)) { deferAnnounceUntil = 0f; return; }
            if (SelectedIndex != deferredFrom) { deferAnnounceUntil = 0f; return; }
            if (Now() < deferAnnounceUntil) return;
            deferAnnounceUntil = 0f;
            AnnounceContext();
        }

        private static float Now()
        {
            // Falls back to 0 if the clock cannot be read.
            try { return Time.realtimeSinceStartup; }
            catch { return 0f; }
        }

        public override void Rebuild()
        {
            Items.Clear();
            List<Gameplay.Rung> rungs = Gameplay.Ladder();
            IList strip = GameReflect.GetList(Gameplay.Controller, "mSteps");

            for (int i = 0; i < rungs.Count; i++)
            {
                Gameplay.Rung rung = rungs[i];
                string status = "";
                if (rung.IsCurrent) status = Loc.Get(Str.CurrentLevel);

                // The rungs are sorted, so the lookup uses rung.Index to reach the matching entry
                // in the unsorted mSteps list.
                bool? safe = SafeLevelFlag(strip, rung.Index);
                if (safe.HasValue && safe.Value)
                    status = MenuHelper.Join(status, Loc.Get(Str.SafeLevel));

                Items.Add(new AccessItem
                {
                    Label = rung.Text,
                    Status = status,
                    Tag = rung.Index,
                    GameIndex = rung.Index
                });
            }
        }

        /// <summary>
        /// The selection stays on this screen; the game's ladder is not moved.
        /// </summary>
        protected override void ApplySelection(int index) { }

        protected override bool ActivateCurrent()
        {
            AnnounceCurrent(SpeechPriority.High);
            return true;
        }

        protected override void AnnounceOpen()
        {
            // Stays silent while an announcement is deferred; Tick speaks it later through
            // AnnounceContext.
            if (deferAnnounceUntil > 0f) return;
            Speech.Say(MenuHelper.Join(Name, Summary(), DescribeCurrent()), SpeechPriority.High);
        }

        public override void AnnounceContext()
        {
            Speech.Say(MenuHelper.Join(Name, Summary(), DescribeCurrent()), SpeechPriority.High);
        }

        /// <summary>
        /// Joins the question position, the current prize and the walk-away prize with ". ",
        /// skipping any part that cannot be read. The guaranteed part is always included, as
        /// "guaranteed nothing" when blank.
        /// </summary>
        public string Summary()
        {
            StringBuilder line = new StringBuilder();

            int number = Gameplay.QuestionNumber();
            int size = Gameplay.LadderSize();
            if (number > 0 && size > 0)
                line.Append(Loc.Get(Str.Question)).Append(' ').Append(Loc.Format(Str.PositionOf, number, size));

            string current = Gameplay.CurrentPrize();
            if (!string.IsNullOrEmpty(current))
            {
                if (line.Length > 0) line.Append(". ");
                line.Append(Loc.Format(Str.PlayingFor, current));
            }

            string guaranteed = Gameplay.WalkAwayPrize();
            if (line.Length > 0) line.Append(". ");
            line.Append(string.IsNullOrEmpty(guaranteed)
                ? Loc.Get(Str.GuaranteedNothing)
                : Loc.Format(Str.Guaranteed, guaranteed));

            return line.ToString();
        }

        /// <summary>
        /// Returns the bool marker for the step at index, or null when the list, index or step is
        /// missing or no SafeLevelFields name holds a bool. Rebuild treats null as unmarked.
        /// </summary>
        internal static bool? SafeLevelFlag(IList steps, int index)
        {
            if (steps == null) return null;
            if (index < 0) return null;
            if (index >= steps.Count) return null;

            object step = steps[index];
            if (step == null) return null;

            for (int i = 0; i < SafeLevelFields.Length; i++)
            {
                object value = GameReflect.GetMember(step, SafeLevelFields[i]);
                if (value is bool) return (bool)value;
            }

            return null;
        }
    }
}
