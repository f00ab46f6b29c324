using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The lifeline row, opened from the Lifelines key.
    //
    // Left and Right walk the row; Enter uses the lifeline in focus, which is what a tap on its
    // button does; Backspace goes back to the question without using anything.
    public sealed class LifelineScreen : AccessScreen
    {
        public static readonly LifelineScreen Instance = new LifelineScreen();
        private LifelineScreen()
        {
        }

        public override string Name
        {
            get { return Loc.Get(Str.Lifelines); }
        }

        public override bool StillValid
        {
            // Valid only during a game while the question still offers the lifeline row.
            get { return Gameplay.InGame && Gameplay.InLifelineContext(); }
        }

        public override bool SupportsTypeahead
        {
            get { return false; }
        }

        public override bool HorizontalNavigation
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
                yield return "Left and right move along the lifelines. Enter uses the one in focus";
                yield return "Backspace goes back to the answers without spending one";
                yield return "J reads every lifeline and whether it is still available";
            }
        }

        // Backspace is the question's back, not a typeahead edit.
        public override bool HandleKey(AccessKey key)
        {
            // Only plain Backspace, and only when no typeahead search is running; otherwise the
            // key goes to the base handling.
            if (key.Code == KeyCode.Backspace && key.Plain && !Typeahead.HasActiveSearch)
            {
                LeaveLifelines();
                return true;
            }
            return base.HandleKey(key);
        }

        // Back from the row hides what the game lit for it, and this screen closes in step.
        private void LeaveLifelines()
        {
            object controller = Gameplay.Controller;
            if (controller != null)
            {
                // Both the lifeline highlight and the pyramid are hidden before closing, so the
                // game is left showing the question.
                GameReflect.Invoke(controller, "HideLifelineHighlight");
                GameReflect.Invoke(controller, "HidePyramid");
            }
            ScreenStack.Close(this, false);
            // Back from the row returns to the board, announced as the question does.
            if (ScreenStack.IsOpen(QuestionScreen.Instance))
            {
                QuestionScreen.Instance.AnnounceBoard();
            }
        }

        // Opening the screen again while it is already up -- the Lifelines key pressed twice --
        // rebuilds the row and keeps the place rather than pushing a second copy.
        public void OpenOrRefresh()
        {
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }
            // The lit image is trusted first, the controller's index second; neither gives the
            // first lifeline.
            int gameIndex = Gameplay.HighlightedLifelineByImage();
            if (gameIndex < 0)
            {
                gameIndex = Gameplay.HighlightedLifeline();
            }
            ScreenStack.Push(this, gameIndex < 0 ? 0 : gameIndex);
        }

        public override void Rebuild()
        {
            Items.Clear();
            List<Gameplay.LifelineSlot> slots = Gameplay.Lifelines();
            for (int i = 0; i < slots.Count; i++)
            {
                Gameplay.LifelineSlot slot = slots[i];
                // A used lifeline stays in the row, read as used.
                Items.Add(new AccessItem
                {
                    Label = slot.Name,
                    Status = slot.Available ? Loc.Get(Str.LifelineAvailable) : Loc.Get(Str.LifelineUsed),
                    Enabled = slot.Available,
                    DisabledReason = Loc.Get(Str.LifelineUsed),
                    Tag = slot.Name,
                    GameIndex = slot.Index,
                });
            }
        }

        // The reader's focus is the game's too: the game's highlight follows it.
        protected override void ApplySelection(int index)
        {
            AccessItem item = Current;
            if (item == null)
            {
                return;
            }
            // GameIndex is the slot's own index, not the position in this list.
            Gameplay.SetHighlightedLifeline(item.GameIndex);
        }

        protected override bool ActivateCurrent()
        {
            AccessItem item = Current;
            if (item == null)
            {
                return false;
            }
            // A used lifeline is spoken and the key consumed, so the game is not asked to use it.
            if (!item.Enabled)
            {
                Speech.Say(MenuHelper.Join(item.Label, Loc.Get(Str.LifelineUsed)), SpeechPriority.High);
                return true;
            }
            // False lets the key through to the game, which uses the lifeline itself.
            return false;
        }

        protected override void AnnounceOpen()
        {
            Speech.Say(MenuHelper.Join(Name, DescribeCurrent()), SpeechPriority.High);
        }

        // Reads every lifeline with whether each is still there, for the J key.
        public static void AnnounceAvailability()
        {
            List<Gameplay.LifelineSlot> slots = Gameplay.Lifelines();
            if (slots.Count == 0)
            {
                Speech.Say(Loc.Get(Str.LifelineNone), SpeechPriority.High);
                return;
            }
            System.Text.StringBuilder line = new System.Text.StringBuilder();
            line.Append(Loc.Get(Str.Lifelines));
            int available = 0;
            for (int i = 0; i < slots.Count; i++)
            {
                line.Append(". ").Append(slots[i].Name).Append(", ");
                line.Append(slots[i].Available ? Loc.Get(Str.LifelineAvailable) : Loc.Get(Str.LifelineUsed));
                if (slots[i].Available)
                {
                    available++;
                }
            }
            // All used: the line ends by saying none are left.
            if (available == 0)
            {
                line.Append(". ").Append(Loc.Get(Str.LifelineNone));
            }
            Speech.Say(line.ToString(), SpeechPriority.High);
        }

        // The game moved its own highlight. The lit image is taken first, the controller's index
        // after it, and the reader follows whichever names an entry.
        public void FollowGameHighlight()
        {
            int gameIndex = Gameplay.HighlightedLifelineByImage();
            if (gameIndex < 0)
            {
                gameIndex = Gameplay.HighlightedLifeline();
            }
            if (gameIndex < 0)
            {
                return;
            }
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].GameIndex != gameIndex)
                {
                    continue;
                }
                // Already on that entry: nothing is said, so the same highlight is not read twice.
                if (i == SelectedIndex)
                {
                    return;
                }
                SelectedIndex = i;
                AnnounceCurrent(SpeechPriority.Normal);
                return;
            }
        }
    }
}
