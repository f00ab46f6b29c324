using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace VI_Millionaire
{
    // Audio, Video and Language inside the options menu. Each keeps its own list rather than
    // sharing one: the game rebuilds a page while it is open, a new page replaces the rows
    // rather than appending to them, and reopening Audio has to find Audio.
    public sealed class OptionsPageScreen : AccessScreen
    {
        /// <summary>
        /// One instance per page, each with the game list that holds its rows; all three read the
        /// same index field.
        /// </summary>
        public static readonly OptionsPageScreen Audio = new OptionsPageScreen("Audio", "mAudioChoices", "mCurrentSelected");
        public static readonly OptionsPageScreen Video = new OptionsPageScreen("Video", "mVideoChoice", "mCurrentSelected");
        public static readonly OptionsPageScreen Language = new OptionsPageScreen("Language", "mLanguageChoice", "mCurrentSelected");

        // The current value of each non-slider setting sits in a Text component of its own,
        // keyed off the setting's `mDataValue` tag. A tag not listed here is announced with
        // its label alone.
        private static readonly Dictionary<string, string> ValueFieldByDataValue =
            new Dictionary<string, string>
            {
                { "RESOLUTION", "mResolutionTxt" },
                { "QUALITY", "mQualityTxt" },
                { "DISPLAY", "mFullScreen" },
                { "SUBTITLES", "mSubtitle" },
                { "COUNTRY", "mCountryTxt" }
            };

        private readonly string pageName;
        private readonly string listField;
        private readonly string indexField;

        private object host;

        private OptionsPageScreen(string pageName, string listField, string indexField)
        {
            this.pageName = pageName;
            this.listField = listField;
            this.indexField = indexField;
        }

        public override string Name
        {
            get { return pageName; }
        }

        public override bool StillValid
        {
            // Valid while the game's page object is alive, so the screen drops once the game tears
            // the page down.
            get { return GameReflect.IsLive(host); }
        }

        // leaves a settings page to the options menu, which a second escape then closes.
        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public override IEnumerable<string> ExtraKeyHelp
        {
            get { yield return "Up and down move between settings. Left and right change the setting in focus"; }
        }

        public void OpenOrRefresh(object page)
        {
            // Set before the IsOpen check so a refresh reads the page the game just passed in.
            host = page;

            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }

            // Siblings are closed before the push so only this page is on the stack.
            CloseSiblings();
            ScreenStack.Push(this, -1);
        }

        // One page at a time: opening Video over a still-announcing Audio would interrupt it,
        // and the game only ever shows one of these three pages itself.
        private void CloseSiblings()
        {
            if (!ReferenceEquals(this, Audio))
            {
                // Closed with false, so the game's own page is left alone.
                ScreenStack.Close(Audio, false);
            }

            if (!ReferenceEquals(this, Video))
            {
                ScreenStack.Close(Video, false);
            }

            if (!ReferenceEquals(this, Language))
            {
                ScreenStack.Close(Language, false);
            }
        }

        public void OnGameMoved(object page)
        {
            host = page;

            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            // Follows the game's row after the game moves; the index is looked up as a game index,
            // not a list position.
            FollowGameIndex(CurrentGameIndex(), true);
        }

        // A changed value is read back with the row it belongs to.
        public void OnValueChanged(object page)
        {
            host = page;

            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            Refresh(false);
            // High priority lets the new value cut across whatever was still being spoken.
            AnnounceCurrent(SpeechPriority.High);
        }

        public override void Rebuild()
        {
            Items.Clear();

            // With no page or list there are no rows, so the screen opens empty.
            if (host == null)
            {
                return;
            }

            IList list = GameReflect.GetList(host, listField);

            if (list == null)
            {
                return;
            }

            for (int i = 0; i < list.Count; i++)
            {
                object row = list[i];
                object dataValue = GameReflect.GetMember(row, "mDataValue");
                string value = ValueOf(row, dataValue);

                // The rows are named by their tag strings, which `Humanize` makes speakable.
                Items.Add(new AccessItem
                {
                    Label = MenuHelper.Humanize(dataValue),
                    Value = value,
                    Tag = dataValue == null ? i : (object)dataValue.ToString(),
                    GameIndex = i
                });
            }
        }

        // This screen keeps the cursor on the rows itself.
        public override bool OwnsCursor
        {
            get { return true; }
        }

        // up and down are how you move here, left and right how you change a setting.
        public override bool HorizontalNavigation
        {
            get { return false; }
        }

        protected override void ApplySelection(int index)
        {
            AccessItem item = Current;

            if (item == null || host == null)
            {
                return;
            }

            // Marks the move as vertical so the grid handler reads it as up or down, not as a
            // value change.
            GridNavigation.NoteVerticalMove();

            // The game's index is set before HighlightSelected, which draws the highlight at that
            // index.
            GameReflect.Set(host, indexField, item.GameIndex);
            GameReflect.Invoke(host, "HighlightSelected");
        }

        protected override void OnReset()
        {
            host = null;
        }

        private int CurrentGameIndex()
        {
            // With no page, index 0, which gives the first row.
            return GameReflect.Get(host, indexField, 0);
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

            // A game index with no matching row falls back to the first row.
            return 0;
        }

        // Whatever is worth hearing once this row is adjusted.
        //
        // A slider is read as a whole percentage rather than its raw value: "50" rather than
        // "0.5175". Checked before the `Text` lookup, so the slider's decimals never get read
        // out at all.
        private string ValueOf(object row, object dataValue)
        {
            object sliderObject = GameReflect.GetMember(row, "mSlider");

            if (sliderObject is Slider)
            {
                Slider slider = (Slider)sliderObject;

                try
                {
                    // For a slider from 0 to 1 at 0.5, this yields "50%".
                    int percent = MenuHelper.SliderPercent(slider.value, slider.minValue, slider.maxValue);
                    return percent + "%";
                }
                catch (Exception ex)
                {
                    Log.Exception("OptionsPageScreen.ValueOf.slider", ex);
                    // A slider that cannot be read is announced with no value rather than stopping
                    // the rebuild.
                    return "";
                }
            }

            if (dataValue == null)
            {
                return "";
            }

            string valueField;

            if (ValueFieldByDataValue.TryGetValue(dataValue.ToString(), out valueField))
            {
                // The value is read off the page, not the row; each setting has its Text field on
                // the page.
                return GameReflect.TextField(host, valueField);
            }

            return "";
        }
    }

    // The options menu's current category, announced whenever the game's `mCurrentMenu`
    // changes.
    public sealed class OptionsCategoryScreen : AccessScreen
    {
        public static readonly OptionsCategoryScreen Instance = new OptionsCategoryScreen();

        private object host;
        /// <summary>
        /// Compared with the game's current menu so a category is only spoken once per change.
        /// </summary>
        private object lastMenu;
        private string category = "";

        private OptionsCategoryScreen()
        {
        }

        public override string Name
        {
            get { return MenuHelper.Join("Options", category); }
        }

        public override bool StillValid
        {
            get { return GameReflect.IsLive(host); }
        }

        // Escape is left to the game's options menu.
        public override bool ClosesOnBack
        {
            get { return false; }
        }

        public void OnCategoryChanged(object menuOption)
        {
            host = menuOption;
            AnnounceIfChanged();
        }

        // Runs every frame, so the comparison in `AnnounceIfChanged` is what keeps an unchanged
        // category from being spoken again.
        public override void Tick()
        {
            if (host == null)
            {
                return;
            }

            AnnounceIfChanged();
        }

        private void AnnounceIfChanged()
        {
            if (host == null)
            {
                return;
            }

            object currentMenu = GameReflect.GetMember(host, "mCurrentMenu");

            if (currentMenu == null)
            {
                return;
            }

            // A menu unchanged since last time is skipped only while open, so a closed screen can
            // reopen on the same menu.
            if (object.Equals(currentMenu, lastMenu) && ScreenStack.IsOpen(this))
            {
                return;
            }

            lastMenu = currentMenu;

            string label = MenuHelper.Humanize(currentMenu);

            if (string.IsNullOrEmpty(label))
            {
                return;
            }

            // Two menus with the same readable name are not spoken twice.
            if (label == category && ScreenStack.IsOpen(this))
            {
                return;
            }

            category = label;

            if (!ScreenStack.IsOpen(this))
            {
                // A push does the announcing itself, so the return avoids speaking the category
                // twice.
                ScreenStack.Push(this, -1);
                return;
            }

            Refresh(false);
            AnnounceCurrent(SpeechPriority.High);
        }

        public override void Rebuild()
        {
            Items.Clear();

            // Until a category is known there are no rows.
            if (string.IsNullOrEmpty(category))
            {
                return;
            }

            Items.Add(new AccessItem { Label = category, Tag = category, GameIndex = 0 });
        }

        // The category is only announced; there is nothing to put back.
        protected override void ApplySelection(int index)
        {
        }

        protected override void OnReset()
        {
            host = null;
            category = "";
            lastMenu = null;
        }
    }
}
