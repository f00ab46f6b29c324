/*
 * Voices the cancel-or-buy popup that the pack chooser raises for a pack not yet bought, and
 * mirrors the player's choice back into it. PackSelectionScreen gates it. OpenOrFollow opens it
 * only after that screen has had a key, while its current row is an unbought pack and while a
 * popup button highlight is visible, and StillValid drops it when the pack condition no longer
 * holds. Moving between the two rows writes mToBuy and calls HighlightBuy. While that write runs,
 * the driving flag makes OpenOrFollow skip following, and Enter is passed back to the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The details and buy prompt the game shows when Space is pressed on a pack not yet
    // bought. Its two buttons keep fixed game indices, so nothing is remapped.
    public sealed class PackBuyPromptScreen : AccessScreen
    {
        public static readonly PackBuyPromptScreen Instance = new PackBuyPromptScreen();

        /// <summary>
        /// Row positions equal game indices: cancel is 0 and buy is 1, and buy is the row for which
        /// mToBuy is true.
        /// </summary>
        private const int CancelItem = 0;
        private const int BuyItem = 1;

        private object host;
        /// <summary>
        /// True only inside ApplySelection's write to the game, so a callback it triggers is not
        /// followed back.
        /// </summary>
        private bool driving;

        /// <summary>
        /// Keeps the last non-empty label. When it is empty, Name falls back to PressEnterToBuy.
        /// </summary>
        private string packLabel = "";

        private PackBuyPromptScreen()
        {
        }

        public override string Name
        {
            get { return string.IsNullOrEmpty(packLabel) ? Loc.Get(Str.PressEnterToBuy) : packLabel; }
        }

        private string Terms
        {
            get
            {
                // Price and balance are read fresh on each announcement. A part with no text is
                // passed to Join as an empty string.
                object info = GameReflect.GetMember(host, "mPriceInfo");
                string price = GameReflect.TextField(info, "mPriceAmount");
                string balance = Gameplay.Balance(host);

                return MenuHelper.Join(
                    string.IsNullOrEmpty(price) ? "" : Loc.Format(Str.Price, price),
                    string.IsNullOrEmpty(balance) ? "" : Loc.Format(Str.Balance, balance));
            }
        }

        protected override void AnnounceOpen()
        {
            Speech.Say(MenuHelper.Join(Name, Terms, DescribeCurrent()), SpeechPriority.High);
        }

        public override bool StillValid
        {
            // Only while the pack list still stands on a pack not yet bought.
            get
            {
                return GameReflect.IsLive(host)
                    && PackSelectionScreen.Instance.CurrentIsUnpurchasedPack;
            }
        }

        public override bool HorizontalNavigation
        {
            get { return true; }
        }

        // This popup is its own cancel.
        public override bool ClosesOnBack
        {
            get { return false; }
        }

        // Yes and No, not a search.
        public override bool SupportsTypeahead
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get { yield return "Left and right choose. Enter confirms"; }
        }

        public void OpenOrFollow(object packSelection, string label)
        {
            // If any gate fails, an open prompt is closed and nothing opens.
            if (!PackSelectionScreen.Instance.HasBeenTouched
                || !PackSelectionScreen.Instance.CurrentIsUnpurchasedPack
                || !IsShowing(packSelection))
            {
                if (ScreenStack.IsOpen(this))
                {
                    ScreenStack.Close(this, false);
                }

                return;
            }

            // Placed after the gate, so a call made during ApplySelection can still close the
            // prompt but never moves its cursor.
            if (driving)
            {
                return;
            }

            host = packSelection;

            if (!string.IsNullOrEmpty(label))
            {
                packLabel = label;
            }

            // The start row follows the game's mToBuy: true gives the buy row 1, while false or
            // unreadable gives the cancel row 0.
            int startItem = GameReflect.Get(host, "mToBuy", false) ? BuyItem : CancelItem;

            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                FollowGameIndex(startItem, true);
                return;
            }

            ScreenStack.Push(this, startItem);
        }

        public override void Rebuild()
        {
            Items.Clear();

            // Labels come from the popup's own buttons, falling back to the localized strings when
            // a button or its text is missing.
            Items.Add(new AccessItem
            {
                Label = ButtonLabel(CancelItem, Loc.Get(Str.MenuClosed)),
                Tag = "cancel",
                GameIndex = CancelItem
            });

            Items.Add(new AccessItem
            {
                Label = ButtonLabel(BuyItem, Loc.Get(Str.PressEnterToBuy)),
                Tag = "buy",
                GameIndex = BuyItem
            });
        }

        protected override void ApplySelection(int index)
        {
            AccessItem item = Current;

            if (host == null || item == null)
            {
                return;
            }

            // Reset in finally so the flag cannot stay set if Set or HighlightBuy throws.
            driving = true;

            try
            {
                GameReflect.Set(host, "mToBuy", item.GameIndex == BuyItem);
                GameReflect.Invoke(host, "HighlightBuy");
            }
            finally
            {
                driving = false;
            }
        }

        protected override bool ActivateCurrent()
        {
            // Returning false leaves Enter to the game's popup.
            return false;
        }

        public void CloseFromGame()
        {
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            // Stays open while the popup's buttons are still showing.
            if (IsShowing(host))
            {
                return;
            }

            // Reached only when no button highlight is visible any more.
            ScreenStack.Close(this, false);
        }

        protected override void OnReset()
        {
            host = null;
            packLabel = "";
            driving = false;
        }

        private string ButtonLabel(int index, string fallback)
        {
            IList buttons = GameReflect.GetList(host, "mPopupAnswer");

            // Example: if mPopupAnswer holds one button, index 1 is out of range and gets the
            // fallback.
            if (buttons == null || index < 0 || index >= buttons.Count)
            {
                return fallback;
            }

            string text = GameReflect.TextField(buttons[index], "mText");

            return string.IsNullOrEmpty(text) ? fallback : text;
        }

        private static bool IsShowing(object packSelection)
        {
            IList buttons = GameReflect.GetList(packSelection, "mPopupAnswer");

            if (buttons == null)
            {
                return false;
            }

            for (int i = 0; i < buttons.Count; i++)
            {
                // At least one visible mHighlight counts as showing. A missing button list counts
                // as not showing.
                if (GameReflect.IsVisible(GameReflect.GetMember(buttons[i], "mHighlight")))
                {
                    return true;
                }
            }

            return false;
        }
    }
}
