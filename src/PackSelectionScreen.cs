/*
 * Mirrors the game's question-pack chooser as a row per named pack followed by one continue row,
 * and writes the cursor position back into the game. The game passes its pack-selection object,
 * stored as host, to OpenOrRefresh, OnGameMoved and the OnPack callbacks, and Rebuild reads
 * mAllPacks, mCurrentIndex, the price and the balance from it on each refresh. Space toggles or
 * buys the current pack through the game's SelectUnselect. Enter moves to the continue row and is
 * then left to the game. Announce records the frame it spoke on, so an OnGameMoved on that frame
 * moves the cursor without speaking, and PackBuyPromptScreen reads HasBeenTouched and
 * CurrentIsUnpurchasedPack to decide whether its popup may open.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The question-pack chooser.
    public sealed class PackSelectionScreen : AccessScreen
    {
        public static readonly PackSelectionScreen Instance = new PackSelectionScreen();

        // The continue entry is not one of the packs, so it takes an index outside their range.
        private const int ContinueGameIndex = -1;

        /// <summary>
        /// The game's pack-selection object from the latest callback, and null after OnReset.
        /// </summary>
        private object host;

        // Set once a key has reached this screen; the buy prompt only opens after that.
        public bool HasBeenTouched { get; private set; }

        /// <summary>
        /// Looks the pack up in mAllPacks by the row's GameIndex rather than by the row position,
        /// because Rebuild skips nameless packs and so row positions can lag behind pack indices.
        /// The continue row, a missing host or a missing pack all give false.
        /// </summary>
        public bool CurrentIsUnpurchasedPack
        {
            get
            {
                AccessItem item = Current;

                if (item == null || host == null)
                {
                    return false;
                }

                if (item.GameIndex == ContinueGameIndex)
                {
                    return false;
                }

                object pack = GameReflect.GetListItem(host, "mAllPacks", item.GameIndex);

                if (pack == null)
                {
                    return false;
                }

                return !GameReflect.Get(pack, "mBought", false);
            }
        }

        // The frame a pack's own change was announced on; a move on that same frame is
        // followed without speaking it again.
        private int suppressFollowFrame = -1;

        private PackSelectionScreen()
        {
        }

        public override string Name
        {
            get { return "Question packs"; }
        }

        // True while the game still shows this step of the menu.
        public override bool StillValid
        {
            get { return GameReflect.IsLive(host) && MenuFlow.IsShowingSubStep(host); }
        }

        public override bool OwnsCursor
        {
            get { return true; }
        }

        // Left and right move through the list as well.
        protected override bool AdjustCurrent(int direction)
        {
            // Any direction that is not negative, including 0, moves forward.
            if (direction < 0)
            {
                MovePrevious();
            }
            else
            {
                MoveNext();
            }

            return true;
        }

        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Space selects a pack you own, or buys one you do not";
                yield return "Enter continues with the packs you have chosen, from anywhere in the list";
            }
        }

        public override bool HandleKey(AccessKey key)
        {
            // Set for every key that reaches this screen, including keys then passed to the base
            // handler.
            HasBeenTouched = true;

            // When a typeahead search is active, Space is not toggled here and goes on to
            // base.HandleKey.
            if (key.Code == KeyCode.Space && key.Plain && !Typeahead.HasActiveSearch)
            {
                ToggleCurrent();
                return true;
            }

            return base.HandleKey(key);
        }

        private void ToggleCurrent()
        {
            AccessItem item = Current;

            if (item == null || host == null)
            {
                return;
            }

            // Continue is not a pack.
            if (item.GameIndex == ContinueGameIndex)
            {
                // The continue row only speaks its label, adding the reason when it is disabled.
                Speech.Say(MenuHelper.Join(item.Label, item.Enabled ? "" : item.DisabledReason), SpeechPriority.High);
                return;
            }

            // `SelectUnselect` acts on the game's current index, so that is set first.
            GameReflect.Set(host, "mCurrentIndex", item.GameIndex);

            // Nothing is spoken here. The selection and purchase speech comes from
            // OnPackActivated, OnPackDeactivated and OnPackBought.
            if (!GameReflect.Invoke(host, "SelectUnselect"))
            {
                Log.Warn("PackSelection.SelectUnselect could not be called; Space cannot toggle packs.");
            }
        }

        public void OpenOrRefresh(object packSelection)
        {
            host = packSelection;

            if (ScreenStack.IsOpen(this))
            {
                // Already open: rebuild and speak the context rather than pushing again.
                Refresh(false);
                AnnounceContext();
                return;
            }

            ScreenStack.Push(this, -1);
        }

        public void OnGameMoved(object packSelection)
        {
            host = packSelection;

            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            // Not spoken on the frame a pack's own change was already announced.
            Refresh(false);
            // Example: OnPackBought on frame 500 sets suppressFollowFrame to 500. An OnGameMoved
            // on frame 500 then follows silently, while one on frame 501 is spoken.
            FollowGameIndex(CurrentGameIndex(), CurrentFrame() != suppressFollowFrame);
        }

        public override void Rebuild()
        {
            Items.Clear();

            if (host == null)
            {
                return;
            }

            // The price is read once, for the game's current index, and only that row carries it.
            // Other unbought packs get no price text.
            IList packs = GameReflect.GetList(host, "mAllPacks");
            string balance = BalanceText();
            int currentIndex = CurrentGameIndex();
            string price = PriceText();

            if (packs != null)
            {
                for (int i = 0; i < packs.Count; i++)
                {
                    object pack = packs[i];
                    string baseName = GameReflect.TextField(pack, "mText");

                    // A nameless pack gets no row, but later rows keep their position i as
                    // GameIndex. Example: packs A, unnamed, C give rows with GameIndex 0 and 2.
                    if (string.IsNullOrEmpty(baseName))
                    {
                        continue;
                    }

                    bool bought = GameReflect.Get(pack, "mBought", false);
                    bool selected = GameReflect.Get(pack, "mSelected", false);
                    string itemPrice = i == currentIndex ? price : "";

                    Items.Add(new AccessItem
                    {
                        Label = baseName,
                        Status = StatusFor(bought, selected, itemPrice),
                        Detail = DetailFor(bought, itemPrice, balance),
                        Tag = baseName,
                        GameIndex = i
                    });
                }
            }

            // The game's own continue-button entry.
            AddContinueItem();
        }

        private void AddContinueItem()
        {
            // The continue row is enabled once the selected count reaches the minimum. Example: 2
            // selected with a minimum of 3 disables it with NeedMorePacks for 3. If neither value
            // can be read, both are 0 and the row is enabled.
            int selected = GameReflect.Get(host, "mSelected", 0);
            int min = GameReflect.Get(host, "mMinToSelect", 0);
            bool enough = selected >= min;

            Items.Add(new AccessItem
            {
                Label = ContinueLabel(),
                Status = "",
                Enabled = enough,
                DisabledReason = Loc.Format(Str.NeedMorePacks, min),
                Tag = "continue",
                GameIndex = ContinueGameIndex
            });
        }

        protected override void AnnounceOpen()
        {
            // Opening speaks the name, then how many packs are chosen, then the current row.
            int selected = GameReflect.Get(host, "mSelected", 0);
            Speech.Say(MenuHelper.Join(
                Name,
                Loc.Format(Str.PacksChosen, selected),
                DescribeCurrent()), SpeechPriority.High);
        }

        protected override void ApplySelection(int index)
        {
            AccessItem item = Current;

            if (item == null || host == null)
            {
                return;
            }

            GridNavigation.NoteVerticalMove();

            // The row's GameIndex is written as is, so the continue row writes ContinueGameIndex
            // into mCurrentIndex.
            GameReflect.Set(host, "mCurrentIndex", item.GameIndex);
            GameReflect.Invoke(host, "HighlightSelected");
        }

        protected override bool ActivateCurrent()
        {
            // The last row is taken as continue, because Rebuild appends it after the packs
            // whenever host is set. With no host the list is empty and Enter is not handled.
            AccessItem item = Count > 0 ? Items[Count - 1] : null;

            if (item == null)
            {
                return false;
            }

            if (!item.Enabled)
            {
                Speech.Say(MenuHelper.Join(item.Label, item.DisabledReason), SpeechPriority.High);
                return true;
            }

            // Enter continues from anywhere: the cursor is moved to the continue entry first.
            if (SelectedIndex != Count - 1)
            {
                // Moves the cursor onto the continue row before Enter goes on to the game.
                MoveTo(Count - 1, false);
            }

            // Left to the game, which presses the continue button itself.
            return false;
        }

        protected override void OnClosed()
        {
            // Cleared on close, so the buy prompt cannot open again until a key reaches this
            // screen after it reopens.
            HasBeenTouched = false;
        }

        protected override void OnReset()
        {
            host = null;
            HasBeenTouched = false;
        }

        // Called when the game selects, unselects or buys a pack.

        public void OnPackActivated(object pack)
        {
            Announce(pack, Loc.Get(Str.Selected));
        }

        public void OnPackDeactivated(object pack)
        {
            Announce(pack, Loc.Get(Str.NotSelected));
        }

        // A purchase is announced with the balance left afterwards.
        public void OnPackBought(object pack)
        {
            // The balance is read when the game reports the purchase.
            Announce(pack, MenuHelper.Join(Loc.Get(Str.Purchased), Loc.Format(Str.Balance, BalanceText())));
        }

        private void Announce(object pack, string what)
        {
            try
            {
                // The list is rebuilt only while the screen is open. The spoken name comes from
                // the pack's own mText.
                if (ScreenStack.IsOpen(this))
                {
                    Refresh(false);
                }

                string packName = GameReflect.TextField(pack, "mText");
                // Recorded before speaking, so a cursor move on this frame stays silent.
                suppressFollowFrame = CurrentFrame();
                Speech.Say(MenuHelper.Join(packName, what), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                // A failure is logged, and nothing is spoken for this change.
                Log.Exception("PackSelectionScreen.Announce", ex);
            }
        }

        private static int CurrentFrame()
        {
            try
            {
                // Read inside try, giving -1 if Unity's frame counter cannot be read.
                return Time.frameCount;
            }
            catch
            {
                return -1;
            }
        }

        private int CurrentGameIndex()
        {
            return GameReflect.Get(host, "mCurrentIndex", 0);
        }

        protected override int DefaultStartIndex()
        {
            return IndexOfGameIndex(CurrentGameIndex());
        }

        private int IndexOfGameIndex(int gameIndex)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].GameIndex == gameIndex)
                {
                    return i;
                }
            }

            // An index with no row, such as a skipped nameless pack, starts the cursor on row 0.
            return 0;
        }

        private static string StatusFor(bool bought, bool selected, string price)
        {
            // Example: an unbought pack with price "200" reads NotPurchased, the formatted price
            // and PressSpaceToBuy. A bought pack reads Purchased plus Selected or NotSelected.
            if (!bought)
            {
                return MenuHelper.Join(
                    Loc.Get(Str.NotPurchased),
                    string.IsNullOrEmpty(price) ? "" : Loc.Format(Str.Price, price),
                    Loc.Get(Str.PressSpaceToBuy));
            }

            return MenuHelper.Join(
                Loc.Get(Str.Purchased),
                selected ? Loc.Get(Str.Selected) : Loc.Get(Str.NotSelected));
        }

        // Price and balance, for packs not yet bought.
        private static string DetailFor(bool bought, string price, string balance)
        {
            // Bought packs, or an unknown balance, get no detail at all.
            if (bought || string.IsNullOrEmpty(balance))
            {
                return "";
            }

            return MenuHelper.Join(
                string.IsNullOrEmpty(price) ? "" : Loc.Format(Str.Price, price),
                Loc.Format(Str.Balance, balance));
        }

        private string PriceText()
        {
            object info = GameReflect.GetMember(host, "mPriceInfo");

            if (info != null)
            {
                return GameReflect.TextField(info, "mPriceAmount");
            }

            return "";
        }

        private string ContinueLabel()
        {
            string text = GameReflect.TextField(host, "mContinueText");

            // Falls back to the fixed word "Continue" when the game's continue text is missing or
            // empty.
            return string.IsNullOrEmpty(text) ? "Continue" : text;
        }

        private string BalanceText()
        {
            return Gameplay.Balance(host);
        }
    }
}
