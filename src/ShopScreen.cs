using System.Collections;
using System.Collections.Generic;

namespace VI_Millionaire {
    /// <summary>
    /// The Lifelines Shop, drivable from the keyboard.
    /// </summary>
    ///
    /// <remarks>
    /// This mirrors the list, the balance and the selection onto an accessible menu, and writes the
    /// selection back with the game's own <c>HighlightSelected</c> so the list the viewer sees and the
    /// list the keyboard drives never disagree.
    /// </remarks>
    public sealed class ShopScreen : AccessScreen {
        internal string MoneyText() => Gameplay.Balance(host);

        public static readonly ShopScreen Instance = new ShopScreen();

        private object host;
        private bool driving;
        private ShopScreen() { }

        public override string Name => Loc.Format(Str.Balance, MoneyText()).Trim();

        public override bool StillValid => GameReflect.IsLive(host);

        public override IEnumerable<string> ExtraKeyHelp {
            get { yield return "Up and down move through the packs. Enter opens the buy prompt. Escape leaves the shop"; }
        }

        /// <summary>Opens the shop on the game's current selection, or refreshes it if it is already showing that shop.</summary>
        public void Open(object menuShop) {
            if (ScreenStack.IsOpen(this) && host == menuShop) { Refresh(false); return; }
            host = menuShop;
            // A negative game selection opens on the first pack.
            int selected = GameReflect.Get<int>(host, "mCurrentSelected", 0);
            ScreenStack.Push(this, selected < 0 ? 0 : selected);
        }

        public override void Rebuild() {
            Items.Clear();
            if (host == null) return;
            IList choices = GameReflect.GetList(host, "mShopChoices");
            if (choices == null) return;
            // The default of -1 matches no index, so when the selection cannot be read no pack
            // gets a price.
            int selected = GameReflect.Get<int>(host, "mCurrentSelected", -1);
            for (int i = 0; i < choices.Count; i++) {
                object choice = choices[i];
                if (choice == null) continue;
                bool bought = IsBought(choice);
                // Only the highlighted, unbought pack gets a price. The game's info panel
                // describes just that one, and the others have no readable price.
                string price = bought ? "" : PriceOf(choice, i == selected);
                Items.Add(new AccessItem {
                    Label = GameReflect.TextField(choice, "mText"),
                    Status = MenuHelper.Join(
                        Loc.Get(bought ? Str.Purchased : Str.NotPurchased),
                        PurchaseText.Money(Str.Price, price)),
                    Enabled = true,
                    Tag = i,
                    GameIndex = i
                });
            }
        }

        protected override void ApplySelection(int index) {
            AccessItem current = Current;
            if (host == null || current == null) return;
            // The flag makes OnHighlightSelected ignore the HighlightSelected call raised by this
            // write-back. Without it, the screen would re-follow its own change. finally clears it
            // even if the invoke throws.
            driving = true;
            try {
                GameReflect.Set(host, "mCurrentSelected", current.GameIndex);
                GameReflect.Invoke(host, "HighlightSelected");
            } finally { driving = false; }
            Refresh(false);
        }

        protected override void OnReset() {
            host = null;
            driving = false;
            HasBeenTouched = false;
        }

        protected override void OnClosed() {
            HasBeenTouched = false;
        }

        public override bool HandleKey(AccessKey key) {
            // The key is marked as handled before the base class processes it, so a buy prompt
            // raised by this very key already counts as player-driven.
            HasBeenTouched = true;
            return base.HandleKey(key);
        }

        /// <summary>
        /// Follows the game's own selection changes. A selection change while the buy prompt is open
        /// closes the prompt back to this list.
        /// </summary>
        public void OnHighlightSelected(object menuShop) {
            if (menuShop == null) return;
            if (driving) return;
            // A different shop object, or one that is not open, starts over through Open instead
            // of following a stale list.
            if (host != menuShop || !ScreenStack.IsOpen(this)) { Open(menuShop); return; }
            // When the list selection moves while the prompt is open, the player has left the
            // prompt, so only the prompt closes and the list selection is not followed this time.
            if (ScreenStack.IsOpen(ShopBuyPromptScreen.Instance)) { ClosePrompt(); return; }
            int index = GameReflect.Get<int>(host, "mCurrentSelected", -1);
            AccessItem current = Current;
            // An index outside the list, or one equal to the cursor, only refreshes. MoveTo is
            // used only for a valid and different pack.
            if (current != null && current.GameIndex == index) Refresh(false);
            else if (index >= 0 && index < Count) MoveTo(index, true);
            else Refresh(false);
        }

        /// <remarks>
        /// The buy prompt is opened only when the player has driven this screen with its own keys and the
        /// game's buy popup is actually showing; otherwise any open prompt is closed.
        /// </remarks>
        public void OnHighlightBuy(object menuShop) {
            if (menuShop == null) return;
            // A buy highlight the player did not cause with this screen's keys never opens the
            // prompt.
            if (!HasBeenTouched) { ClosePromptIfOpen(); return; }
            if (!IsBuyPopupShowing(menuShop)) { ClosePromptIfOpen(); return; }
            if (host != menuShop || !ScreenStack.IsOpen(this)) Open(menuShop);
            AccessItem current = Current;
            if (current == null) return;
            object entry = GameReflect.GetListItem(host, "mShopChoices", current.GameIndex);
            ShopBuyPromptScreen.Instance.OpenOrFollow(host, entry, current.Label, PriceOf(entry, true));
        }

        /// <summary>True once the player has driven this screen with its own keys; cleared when it closes.</summary>
        public bool HasBeenTouched { get; private set; }

        /// <summary>True when any of the popup's answer texts is visible.</summary>
        private static bool IsBuyPopupShowing(object menuShop) {
            IList popups = GameReflect.GetList(menuShop, "mShopPopupAnswer");
            if (popups == null) return false;
            for (int i = 0; i < popups.Count; i++) {
                object text = GameReflect.GetMember(popups[i], "mText");
                if (GameReflect.IsVisible(text)) return true;
            }
            return false;
        }

        private void ClosePromptIfOpen() {
            if (ScreenStack.IsOpen(ShopBuyPromptScreen.Instance)) ClosePrompt();
        }

        public override bool ClosesOnBack => false;

        /// <summary>A pack counts as bought when any of its bought markers is enabled.</summary>
        internal static bool IsBought(object entry) {
            IList images = GameReflect.GetList(entry, "mBoughtImages");
            if (images == null) return false;
            for (int i = 0; i < images.Count; i++) {
                object enabled = GameReflect.GetMember(images[i], "enabled");
                // The reflected value is boxed. Anything other than a true bool, including null,
                // counts as not enabled.
                if (enabled is bool on && on) return true;
            }
            return false;
        }

        /// <summary>The price shown in the shop's info panel, which only describes the highlighted pack.</summary>
        private string PriceOf(object entry, bool isHighlighted) {
            if (!isHighlighted) return "";
            return GameReflect.TextField(GameReflect.GetMember(host, "mShopInfos"), "mPriceAmount");
        }

        /// <summary>
        /// Closes the buy prompt and returns to the list. The current pack is not re-announced when the
        /// prompt already has an outcome to speak.
        /// </summary>
        private void ClosePrompt() {
            // The pending flag is read before closing. OnClosed of the prompt clears it while it
            // speaks the outcome.
            bool outcomePending = ShopBuyPromptScreen.Instance.OutcomePending;
            ScreenStack.Close(ShopBuyPromptScreen.Instance, false);
            Refresh(false);
            if (!outcomePending) AnnounceCurrent(SpeechPriority.Normal);
        }
    }

    /// <summary>
    /// The yes/no a purchase asks for. Moving between Cancel and Buy writes the choice back to the
    /// game's <c>mToBuy</c> and lets the game redraw its buttons through <c>HighlightBuy</c>.
    /// </summary>
    public sealed class ShopBuyPromptScreen : AccessScreen {
        public static readonly ShopBuyPromptScreen Instance = new ShopBuyPromptScreen();

        private const int CancelItem = 0;
        private const int BuyItem = 1;

        private object host;
        private object entry;
        private bool driving;
        private bool outcomePending;
        private string label = "";
        private string price = "";

        public bool OutcomePending => outcomePending;

        private ShopBuyPromptScreen() { }

        public override string Name {
            get {
                string summary = MenuHelper.Join(
                    label,
                    PurchaseText.Money(Str.Price, price),
                    PurchaseText.Money(Str.Balance, Gameplay.Balance(host)));
                return !string.IsNullOrEmpty(summary) ? summary : Loc.Get(Str.PressEnterToBuy);
            }
        }

        public override bool StillValid => GameReflect.IsLive(host);

        public override bool HorizontalNavigation => true;

        public override bool ClosesOnBack => false;

        public override bool SupportsTypeahead => false;

        public override IEnumerable<string> ExtraKeyHelp {
            get { yield return "Left and right choose. Enter confirms. Escape cancels"; }
        }

        /// <summary>
        /// Opens the buy prompt on the game's own choice, or, when it is already open, moves onto that
        /// choice.
        /// </summary>
        public void OpenOrFollow(object menuShop, object shopEntry, string itemLabel, string itemPrice) {
            // Ignores the HighlightBuy call that this prompt's own ApplySelection makes.
            if (driving) return;
            host = menuShop;
            entry = shopEntry;
            // An empty label or price keeps the previous value, so a follow-up call with less
            // information does not blank the name.
            if (!string.IsNullOrEmpty(itemLabel)) label = itemLabel;
            if (!string.IsNullOrEmpty(itemPrice)) price = itemPrice;
            // The game's mToBuy decides the side: true means Buy, anything else means Cancel.
            int index = GameReflect.Get<bool>(host, "mToBuy", false) ? BuyItem : CancelItem;
            if (ScreenStack.IsOpen(this)) {
                if (SelectedIndex != index) MoveTo(index, true);
                return;
            }
            // Cleared only on a fresh open. Following inside an open prompt keeps an outcome that
            // is already pending.
            outcomePending = false;
            ScreenStack.Push(this, index);
        }

        public override void Rebuild() {
            Items.Clear();
            Items.Add(new AccessItem { Label = ButtonLabel(CancelItem, Loc.Get(Str.MenuClosed)), Tag = "cancel", GameIndex = CancelItem });
            Items.Add(new AccessItem { Label = ButtonLabel(BuyItem, Loc.Get(Str.PressEnterToBuy)), Tag = "buy", GameIndex = BuyItem });
        }

        /// <summary>
        /// The popup's own Cancel/Buy text. The fixed strings are the fallback, not the reading.
        /// </summary>
        private string ButtonLabel(int index, string fallback) {
            IList buttons = GameReflect.GetList(host, "mShopPopupAnswer");
            // The button list is indexed by the same 0 and 1 as CancelItem and BuyItem.
            if (buttons == null || index < 0 || index >= buttons.Count) return fallback;
            string text = GameReflect.TextField(buttons[index], "mText");
            return !string.IsNullOrEmpty(text) ? text : fallback;
        }

        protected override void ApplySelection(int index) {
            if (host == null) return;
            driving = true;
            try {
                GameReflect.Set(host, "mToBuy", index == BuyItem);
                GameReflect.Invoke(host, "HighlightBuy");
            } finally { driving = false; }
        }

        protected override bool ActivateCurrent() {
            AccessItem current = Current;
            if (current == null) return false;
            // Only Buy arms an outcome. Returning false leaves the confirming to the game, and the
            // result is read when the prompt closes.
            if (current.GameIndex == BuyItem) outcomePending = true;
            Speech.Say(current.Label, SpeechPriority.High);
            return false;
        }

        protected override void OnClosed() {
            if (!outcomePending) return;
            outcomePending = false;
            // The bought markers are read when the prompt closes, after the game has acted on the
            // choice.
            bool bought = ShopScreen.IsBought(entry);
            Speech.Say(MenuHelper.Join(label,
                Loc.Get(bought ? Str.Purchased : Str.NotPurchased),
                PurchaseText.Money(Str.Balance, Gameplay.Balance(host))), SpeechPriority.High);
        }

        protected override void OnReset() {
            host = null;
            entry = null;
            label = "";
            price = "";
            driving = false;
            outcomePending = false;
        }
    }

    /// <summary>Purchase labels shared by the shop and its confirmation.</summary>
    internal static class PurchaseText {

        /// <summary>The first non-empty member among names that vary between the game's UI objects.</summary>
        internal static string FirstText(object instance, params string[] fieldNames) {
            if (instance == null || fieldNames == null) return "";
            for (int i = 0; i < fieldNames.Length; i++) {
                string text = GameReflect.TextField(instance, fieldNames[i]);
                if (!string.IsNullOrEmpty(text)) return text;
            }
            return "";
        }

        internal static string Money(Str key, string amount) =>
            string.IsNullOrEmpty(amount) ? "" : Loc.Format(key, amount);

        /// <summary>
        /// The player's balance and the price, compared by the digits in the strings both read from.
        /// Returns false when either amount cannot be read, leaving affordability unknown.
        /// </summary>
        internal static bool CanAfford(string price, string balance, out bool affordable) {
            affordable = false;
            long cost;
            if (!TryAmount(price, out cost)) return false;
            long have;
            if (!TryAmount(balance, out have)) return false;
            affordable = have >= cost;
            return true;
        }

        private static bool TryAmount(string text, out long amount) {
            amount = 0;
            if (string.IsNullOrEmpty(text)) return false;
            // Every non-digit character is skipped, so separators and currency signs are ignored,
            // and "1,000" reads as 1000. A string with no digits at all fails.
            bool any = false;
            long value = 0;
            for (int i = 0; i < text.Length; i++) {
                char c = text[i];
                if (c >= '0' && c <= '9') {
                    any = true;
                    value = value * 10 + (c - '0');
                    // The limit of 1000000000 keeps the running value well within a long. Larger
                    // amounts are treated as unreadable.
                    if (value > 1000000000L) return false;
                }
            }
            amount = value;
            return any;
        }
    }
}
