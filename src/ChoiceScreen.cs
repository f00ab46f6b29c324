/*
 * Turns a game object's list of choice containers, read by reflection, into spoken items, and
 * keeps the cursor on whichever container the game has lit. OpenOrRefresh stores the host and
 * reads a title, then pushes the screen or refreshes it. Rebuild makes one item for each container
 * that has text or a data value. OnGameMoved moves the cursor to the game's current choice, and
 * ApplySelection writes the cursor's game index back into the host's index field. The host, the
 * title and the last logged index hold state for one opening, and OnReset clears them.
 */
namespace VI_Millionaire
{
    /// <summary>
    /// A short list of things to pick between, one container per choice, following the
    /// container the game has lit.
    /// </summary>
    public sealed class ChoiceScreen : AccessScreen
    {
        /// <summary>
        /// SimpleChoice and SimpleOption read the same list and index fields; they differ only in
        /// the type name used for the fallback Name and in the log lines.
        /// </summary>
        public static readonly ChoiceScreen SimpleChoice =
            new ChoiceScreen("SimpleChoice", "mGameplayChoices", "mCurrentSelected");

        public static readonly ChoiceScreen SimpleOption =
            new ChoiceScreen("SimpleOption", "mGameplayChoices", "mCurrentSelected");

        #region State

        /// <summary>
        /// Member names handed to GameReflect: the list of containers and the host's selected
        /// index.
        /// </summary>
        private readonly string gameTypeName;
        private readonly string listField;
        private readonly string indexField;

        private object host;
        private string title;
        private int lastLoggedIndex = -1;

        #endregion

        #region Construction

        private ChoiceScreen(string gameTypeName, string listField, string indexField)
        {
            this.gameTypeName = gameTypeName;
            this.listField = listField;
            this.indexField = indexField;
        }

        #endregion

        #region Membership

        public override string Name
        {
            get
            {
                // A title read at open wins; otherwise the humanized type name is spoken.
                if (!string.IsNullOrEmpty(title))
                {
                    return title;
                }

                return MenuHelper.Humanize(gameTypeName);
            }
        }

        public override bool StillValid =>
            GameReflect.IsLive(host) && MenuFlow.IsShowingSubStep(host);

        public override bool ClosesOnBack => false;

        #endregion

        #region Opening and closing

        public void OpenOrRefresh(object instance)
        {
            host = instance;

            // The title is read before the push or refresh, so Name is already current when the
            // screen announces itself.
            title = ReadTitle(instance);
            LogContents();

            // When the screen is already open it is rebuilt in place, so a repeated call never
            // stacks a second copy.
            if (ScreenStack.IsOpen(this))
            {
                Refresh();
                return;
            }

            ScreenStack.Push(this, startIndex: -1);
        }

        // Logs everything that decides what is spoken, once per open.
        private void LogContents()
        {
            if (!AccessSettings.VerboseLogging || host == null)
            {
                return;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append("[choices] ").Append(gameTypeName).Append(' ').Append(title).Append(" —");

            var list = GameReflect.GetList(host, listField);
            sb.Append(" array=").Append(list == null ? -1 : list.Count);
            if (list != null)
            {
                for (int i = 0; i < list.Count; i++)
                {
                    sb.Append(" [").Append(i).Append("]'")
                      .Append(GameReflect.TextField(list[i], "mText")).Append("'=")
                      .Append(GameReflect.GetMember(list[i], "mDataValue"))
                      .Append(" drawn=").Append(GameReflect.IsVisible(GameReflect.GetMember(list[i], "mText")));
                }
            }

            // ADULT_FAST is a member of the host, not one of the list's containers, so it is
            // logged on its own: whether it exists, and if so its text, drawn state and data
            // value.
            var loose = GameReflect.GetMember(host, "ADULT_FAST");
            sb.Append(" ADULT_FAST=").Append(loose == null ? "missing" : "present");
            if (loose != null)
            {
                var text = GameReflect.GetMember(loose, "mText");
                sb.Append(" text='").Append(GameReflect.TextOf(text)).Append('\'')
                  .Append(" drawn=").Append(GameReflect.IsVisible(text))
                  .Append(" value=").Append(GameReflect.GetMember(loose, "mDataValue"));
            }

            Log.Speech(sb.ToString());
        }

        #endregion

        #region Following the game

        public void OnGameMoved(object instance)
        {
            host = instance;
            // A game move never opens this screen; only OpenOrRefresh does.
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }

            // The game moved its own highlight; follow it and announce.
            LogMove();
            // No Refresh happens here, so the cursor is matched against the items from the last
            // rebuild.
            FollowGameIndex(CurrentGameIndex(), announce: true);
        }

        private void LogMove()
        {
            if (!AccessSettings.VerboseLogging || host == null)
            {
                return;
            }

            int current = GameReflect.Get(host, indexField, -1);
            // lastLoggedIndex starts at -1, so while the recorded index reads as the -1 default
            // nothing is logged until it changes.
            if (current == lastLoggedIndex)
            {
                return;
            }
            lastLoggedIndex = current;

            Log.Speech("[choice-move] " + gameTypeName + " " + title +
                " index=" + current + " lit=" + LitGameIndex() + " items=" + Count);
        }

        #endregion

        #region Population

        public override void Rebuild()
        {
            Items.Clear();

            if (host == null)
            {
                return;
            }

            var list = GameReflect.GetList(host, listField);
            if (list == null)
            {
                return;
            }

            // GameIndex keeps the position in the game's list even when containers are skipped.
            // For example, if container 0 has no name, item 0 carries GameIndex 1.
            for (int i = 0; i < list.Count; i++)
            {
                AddChoice(list[i], i);
            }
        }

        private void AddChoice(object container, int gameIndex)
        {
            string name = GameReflect.TextField(container, "mText");

            // Where the container has no text, its data value's name is used instead.
            object dataValue = GameReflect.GetMember(container, "mDataValue");
            // Text comes first and the humanized data value second; if both are empty, the
            // container gets no item.
            if (string.IsNullOrEmpty(name))
            {
                name = MenuHelper.Humanize(dataValue);
            }

            if (string.IsNullOrEmpty(name))
            {
                return;
            }

            Items.Add(new AccessItem
            {
                Label = name,
                Status = TimerHint(dataValue),
                Tag = name,
                GameIndex = gameIndex
            });
        }

        protected override void ApplySelection(int index)
        {
            var item = Current;
            if (item == null || host == null)
            {
                return;
            }

            // The game index is checked against the list's current length, because the items may
            // be left over from an earlier rebuild.
            int count = GameReflect.ListCount(host, listField);
            if (item.GameIndex < 0 || item.GameIndex >= count)
            {
                return;
            }

            // Only the game's index field is written here; nothing is invoked, so any redraw is
            // left to the game.
            GameReflect.Set(host, indexField, item.GameIndex);
        }

        protected override void OnReset()
        {
            host = null;
            title = null;
            lastLoggedIndex = -1;
        }

        #endregion

        #region Game state

        private int CurrentGameIndex()
        {
            // The lit container wins; the recorded index is the fallback.
            int lit = LitGameIndex();
            // A drawn mOrange highlight wins. Without one, the recorded index is used, defaulting
            // to 0 when it can't be read.
            return lit < 0 ? GameReflect.Get(host, indexField, 0) : lit;
        }

        /// <summary>
        /// The first container whose highlight is drawn, or -1.
        /// </summary>
        private int LitGameIndex()
        {
            var list = GameReflect.GetList(host, listField);
            if (list == null)
            {
                return -1;
            }

            for (int i = 0; i < list.Count; i++)
            {
                if (GameReflect.IsVisible(GameReflect.GetMember(list[i], "mOrange")))
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// The cursor starts on the item whose game index matches the game's current choice.
        /// </summary>
        protected override int DefaultStartIndex() => IndexOfGameIndex(CurrentGameIndex());

        private int IndexOfGameIndex(int gameIndex)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].GameIndex == gameIndex)
                {
                    return i;
                }
            }
            // An unmatched or skipped game index lands the cursor on the first item.
            return 0;
        }

        /// <summary>Whether a choice turns the timer on or off, by its data value.</summary>
        private static string TimerHint(object dataValue)
        {
            if (dataValue == null)
            {
                return "";
            }

            string value = dataValue.ToString();
            // Only the exact strings TIMER and NO_TIMER give a status; any other data value leaves
            // the status empty.
            if (value == "TIMER")
            {
                return Loc.Get(Str.TimerOn);
            }
            if (value == "NO_TIMER")
            {
                return Loc.Get(Str.TimerOff);
            }

            return "";
        }

        private static string ReadTitle(object instance)
        {
            // The game's own label for the setup (mSelectionMode), where there is one.
            var mode = GameReflect.GetMember(instance, "mSelectionMode");
            // With no mSelectionMode the title stays empty, so Name falls back to the type name.
            if (mode != null)
            {
                return MenuHelper.Humanize(mode);
            }

            return "";
        }

        #endregion
    }
}
