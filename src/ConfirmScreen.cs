using System.Collections;
using UnityEngine;

namespace VI_Millionaire
{
    /// <summary>
    /// The Yes/No popup asking whether someone really wants to walk away.
    ///
    /// The selection is driven by rewriting the game's own flag and letting its
    /// HighlightPopup redraw.
    /// </summary>
    public sealed class ConfirmScreen : AccessScreen
    {
        private const int NoItem = 0;
        private const int YesItem = 1;
        /// <summary>
        /// The popup counts as up only when its group's alpha is above this, so a nearly faded
        /// group reads as closed.
        /// </summary>
        private const float VisibleAlpha = 0.05f;

        public static readonly ConfirmScreen Instance = new ConfirmScreen();

        #region State

        // Typed loosely on purpose: the member names are read as strings.
        private object controller;

        #endregion

        #region Construction

        private ConfirmScreen()
        {
        }

        #endregion

        #region Membership

        public override string Name => Loc.Get(Str.ConfirmPrompt);

        public override bool StillValid => GameReflect.Alive(controller) && IsShowing(controller);

        public override bool HorizontalNavigation => true;

        public override bool ClosesOnBack => false;

        public override bool SupportsTypeahead => false;

        public override System.Collections.Generic.IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Left and right choose. Enter confirms";
            }
        }

        #endregion

        #region Opening and closing

        public void OnHighlight(object uiController)
        {
            if (!IsShowing(uiController))
            {
                if (ScreenStack.IsOpen(this))
                {
                    ScreenStack.Close(this, announce: false);
                }

                return;
            }

            // Stored only once the popup is confirmed up, so a hidden popup leaves the earlier
            // controller in place.
            controller = uiController;

            if (!ScreenStack.IsOpen(this))
            {
                // mInYes false maps to No at 0 and true to Yes at 1, which match both the list
                // position and the game index.
                ScreenStack.Push(this, startIndex: SelectedGameIndex());
                return;
            }

            // The game moves its own highlight while this is open, so follow it rather than
            // stacking again.
            Refresh();
            FollowGameIndex(SelectedGameIndex(), announce: true);
        }

        /// <summary>
        /// Takes the screen down when the game reports the popup gone, unless it is still showing.
        /// </summary>
        public void CloseFromGame()
        {
            if (ScreenStack.IsOpen(this) && !IsShowing(controller))
            {
                ScreenStack.Close(this, announce: false);
            }
        }

        #endregion

        #region Population

        public override void Rebuild()
        {
            Items.Clear();

            // No comes first so its position and game index agree with the game's answer list,
            // whose slot 0 is No.
            Items.Add(new AccessItem { Label = ButtonLabel(NoItem, "No"), Tag = "no", GameIndex = NoItem });
            Items.Add(new AccessItem { Label = ButtonLabel(YesItem, "Yes"), Tag = "yes", GameIndex = YesItem });
        }

        protected override void AnnounceOpen()
        {
            // Speaks the answer locked in earlier, if any, between the title and the current
            // button.
            Speech.Say(MenuHelper.Join(Name, GameState.LockedInAnswer, DescribeCurrent()), SpeechPriority.High);
        }

        #endregion

        #region Dispatch

        protected override void ApplySelection(int index)
        {
            var item = Current;
            if (controller == null || item == null)
            {
                return;
            }

            // Only the flag is written; the game's HighlightPopup then redraws from it, so the
            // order matters.
            GameReflect.Set(controller, "mInYes", item.GameIndex == YesItem);

            // The game's own redraw moves the highlight.
            GameReflect.Invoke(controller, "HighlightPopup");
        }

        /// <summary>
        /// Enter is left to the game, which confirms the choice itself.
        /// </summary>
        protected override bool ActivateCurrent() => false;

        protected override void OnReset()
        {
            controller = null;
        }

        #endregion

        #region Game state

        private int SelectedGameIndex() => GameReflect.Get(controller, "mInYes", false) ? YesItem : NoItem;

        /// <summary>
        /// The button's own text, or the fallback when it has none.
        /// </summary>
        private string ButtonLabel(int index, string fallback)
        {
            var answers = GameReflect.GetList(controller, "mWalkAwayPopupAnswer");
            if (answers == null || index < 0 || index >= answers.Count)
            {
                return fallback;
            }

            string text = GameReflect.TextField(answers[index], "mText");
            return string.IsNullOrEmpty(text) ? fallback : text;
        }

        /// <summary>Whether the popup is showing on the given controller.</summary>
        public bool IsShowingFor(object uiController) => IsShowing(uiController);

        private static bool IsShowing(object uiController)
        {
            if (uiController == null)
            {
                return false;
            }

            // The popup tweens; where the tween is present, its direction decides.
            var tween = GameReflect.GetMember(uiController, "mPopupTween");
            if (tween != null && GameReflect.GetMember(tween, "mForward") != null)
            {
                return GameReflect.Get(tween, "mForward", false);
            }

            // Otherwise its opacity says whether it is up.
            var group = GameReflect.GetMember(uiController, "mPopupCanvasGroup");
            if (group != null)
            {
                // Both the visibility check and the alpha must pass for the popup to count as up.
                return GameReflect.IsVisible(group) && GameReflect.Get(group, "alpha", 0f) > VisibleAlpha;
            }

            return GameReflect.InvokeResult(uiController, "IsInPopup", false);
        }

        #endregion
    }
}
