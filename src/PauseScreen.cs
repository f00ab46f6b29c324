/*
 * Mirrors the UI controller's two-button pause popup, with Resume at index 0 and Leave at index 1,
 * through the controller's mPauseInYes flag. Open pushes the screen on the row that flag selects,
 * and OnHighlightChanged follows changes the game makes later. ApplySelection writes the flag back
 * and calls HighlightPause. Labels come from mPausePopupAnswer with fixed fallbacks, validity
 * depends only on the controller being alive, and Enter speaks the choice before leaving the key
 * to the game.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The UIController's own pause menu: Resume and Leave. Its root is the UI controller and it
    // stays active, so its visibility cannot be read from it.
    public sealed class PauseScreen : AccessScreen
    {
        public static readonly PauseScreen Instance = new PauseScreen();

        /// <summary>
        /// Set by Open and OnHighlightChanged, and cleared by CloseFromGame and OnReset.
        /// </summary>
        private object controller;

        private PauseScreen()
        {
        }

        public override string Name
        {
            get { return Loc.Get(Str.Paused); }
        }

        public override bool StillValid
        {
            get { return GameReflect.Alive(controller); }
        }

        public override bool HorizontalNavigation
        {
            get { return true; }
        }

        // This menu is its own cancel: escape and the back buttons resume rather than closing.
        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override bool SupportsTypeahead
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Left and right choose. Enter confirms. Escape resumes";
            }
        }

        public void Open(object uiController)
        {
            controller = uiController;

            // mPauseInYes true starts on Leave, row 1. False or unreadable starts on Resume, row
            // 0.
            bool pauseInYes = GameReflect.Get(controller, "mPauseInYes", false);
            ScreenStack.Push(this, pauseInYes ? 1 : 0);
        }

        public void OnHighlightChanged(object uiController)
        {
            // While closed, highlight changes are ignored and the stored controller is not
            // updated.
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            controller = uiController;
            FollowGameIndex(GameReflect.Get(uiController, "mPauseInYes", false) ? 1 : 0, true);
        }

        public void CloseFromGame()
        {
            // Clears the controller before closing, and calls Close even when the screen is not
            // open.
            controller = null;
            ScreenStack.Close(this, false);
        }

        public override void Rebuild()
        {
            Items.Clear();

            // With no controller the list stays empty, so there is nothing to announce or select.
            if (controller == null)
            {
                return;
            }

            IList buttons = GameReflect.GetList(controller, "mPausePopupAnswer");
            Items.Add(new AccessItem
            {
                Label = LabelFor(buttons, 0, "Resume"),
                Tag = "resume",
                GameIndex = 0
            });
            Items.Add(new AccessItem
            {
                Label = LabelFor(buttons, 1, "Leave"),
                Tag = "leave",
                GameIndex = 1
            });
        }

        protected override void AnnounceOpen()
        {
            // A disconnected controller is spoken before everything else in the opening
            // announcement.
            string disconnected = ControllerDisconnected() ? "Controller disconnected" : "";
            Speech.Say(MenuHelper.Join(disconnected, Loc.Get(Str.Paused), DescribeCurrent()), SpeechPriority.High);
        }

        protected override void ApplySelection(int index)
        {
            if (controller == null)
            {
                return;
            }

            // Row 1 sets the flag true and row 0 sets it false, and HighlightPause then redraws
            // the game's highlight.
            GameReflect.Set(controller, "mPauseInYes", index == 1);
            GameReflect.Invoke(controller, "HighlightPause");
        }

        protected override bool ActivateCurrent()
        {
            // Speaks the choice and leaves the key itself to the game.
            AccessItem item = Current;

            if (item != null)
            {
                Speech.Say(item.Label, SpeechPriority.High);
            }

            // Returning false leaves Enter for the game to act on.
            return false;
        }

        protected override void OnReset()
        {
            controller = null;
        }

        private bool ControllerDisconnected()
        {
            object text = GameReflect.GetMember(controller, "mControllerText");

            if (text == null)
            {
                return false;
            }

            // The text can stay active while faded out, so its alpha is read where there is one.
            object alpha = GameReflect.GetMember(text, "alpha");

            // Example: alpha 0.3 counts as connected and 0.8 as disconnected. Text with no float
            // alpha falls back to its visibility.
            if (alpha is float)
            {
                return (float)alpha > 0.5f;
            }

            return GameReflect.IsVisible(text);
        }

        private static string LabelFor(IList buttons, int index, string fallback)
        {
            // A missing list, an index out of range or empty text all give the fixed English
            // fallback.
            if (buttons == null || index < 0 || index >= buttons.Count)
            {
                return fallback;
            }

            string text = GameReflect.TextField(buttons[index], "mText");

            return string.IsNullOrEmpty(text) ? fallback : text;
        }
    }
}
