namespace VI_Millionaire
{
    /// <summary>
    /// The phone-a-friend panel, where the friend being considered is chosen with the left
    /// and right keys and then called with Enter.
    ///
    /// Only the friends the game has left visible are listed, falling back to every named
    /// friend when none of them is drawn.
    /// </summary>
    public sealed class CallAFriendScreen : AccessScreen
    {
        public static readonly CallAFriendScreen Instance = new CallAFriendScreen();

        #region State

        private object controller;
        /// <summary>
        /// Starts at -2 so the first logged move always differs, even when the game reports -1 for
        /// no highlight.
        /// </summary>
        private int lastLoggedIndex = -2;

        #endregion

        #region Construction

        private CallAFriendScreen()
        {
        }

        #endregion

        #region Membership

        public override string Name => Loc.Get(Str.CallAFriend);

        public override bool StillValid =>
            GameReflect.Alive(controller) && IsShowing(controller);

        public override bool ClosesOnBack => false;

        public override bool SupportsTypeahead => false;

        public override System.Collections.Generic.IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Left and right choose a friend. Enter calls them";
                yield return "Space reads the focused friend's name and job again";
            }
        }

        #endregion

        #region Opening and closing

        /// <summary>
        /// Called by the game whenever the panel may have changed; the controller is stored first
        /// so StillValid and Rebuild read the one just passed.
        /// </summary>
        public void OpenOrRefresh(object uiController)
        {
            controller = uiController;
            if (!IsShowing(uiController))
            {
                // The panel is not on screen, so a screen left open for it is taken down.
                if (ScreenStack.IsOpen(this))
                {
                    // Closed silently because the game has already moved on and speech from
                    // elsewhere will follow.
                    ScreenStack.Close(this, announce: false);
                }

                return;
            }
            if (ScreenStack.IsOpen(this))
            {
                // Already open: re-read the panel and move our cursor to the game's highlight
                // rather than stacking again.
                Refresh(announce: false);
                FollowGameIndex(HighlightedIndex(), announce: true);
                return;
            }

            // Pushes with -1, so the start is the list position of the game's highlight, found
            // after the panel is rebuilt; when no entry carries that game index the cursor starts at 0.
            ScreenStack.Push(this, -1);
        }

        public void CloseFromGame()
        {
            if (ScreenStack.IsOpen(this))
            {
                ScreenStack.Close(this, announce: false);
            }
        }

        #endregion

        #region Population

        public override void Rebuild()
        {
            Items.Clear();

            if (controller == null)
            {
                return;
            }

            var friends = GameReflect.GetList(controller, "mFriendsContainer");
            if (friends == null)
            {
                return;
            }

            // GameIndex keeps the friend's slot in the game's list, so entries skipped here leave
            // gaps, e.g. drawn friends at slots 0 and 2 become positions 0 and 1 with game indexes
            // 0 and 2.
            AddFriends(friends, onlyDrawn: true);

            // When no friend is drawn, fall back to every named entry so the panel is not silent.
            if (Items.Count == 0)
            {
                AddFriends(friends, onlyDrawn: false);
            }
        }

        /// <summary>
        /// Entries with no name text are always skipped, whether or not only drawn friends are
        /// wanted.
        /// </summary>
        private void AddFriends(System.Collections.IList friends, bool onlyDrawn)
        {
            for (int i = 0; i < friends.Count; i++)
            {
                var friend = friends[i];
                var nameObject = GameReflect.GetMember(friend, "mName");
                string name = GameReflect.TextOf(nameObject);
                if (string.IsNullOrEmpty(name))
                {
                    continue;
                }

                if (onlyDrawn && !GameReflect.IsVisible(nameObject))
                {
                    continue;
                }

                Items.Add(new AccessItem
                {
                    Label = name,
                    Status = GameReflect.TextField(friend, "mJob"),
                    Tag = name,
                    GameIndex = i
                });
            }
        }

        #endregion

        #region Announcements

        protected override void AnnounceOpen()
        {
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.High);
                return;
            }

            var sb = new System.Text.StringBuilder();
            sb.Append(Name);
            for (int i = 0; i < Items.Count; i++)
            {
                sb.Append(". ").Append(MenuHelper.Join(Items[i].Label, Items[i].Status));
                // The position is spoken only after the selected friend, so the player hears where
                // the cursor sits within the full list.
                if (i == SelectedIndex)
                {
                    sb.Append(". ").Append(MenuHelper.FormatPosition(i, Count));
                }
            }

            Speech.Say(sb.ToString(), SpeechPriority.High);
        }

        /// <summary>
        /// Called when the game moves its highlight; if the screen is not open yet this opens it
        /// instead of following.
        /// </summary>
        public void OnGameMoved(object uiController)
        {
            controller = uiController;
            if (!ScreenStack.IsOpen(this))
            {
                OpenOrRefresh(uiController);
                return;
            }

            // Logged before the refresh, so the log shows the game's state as it arrived.
            LogMove();
            Refresh(announce: false);
            FollowGameIndex(HighlightedIndex(), announce: true);
        }

        /// <summary>
        /// Writes the panel's raw state to the log when the highlighted index changes, so the
        /// mapping from game index to name can be checked.
        /// </summary>
        private void LogMove()
        {
            if (!AccessSettings.VerboseLogging)
            {
                return;
            }

            int highlighted = GameReflect.Get(controller, "mCallAFriendHighlighted", -1);
            // Only a change of index is logged, so repeated calls for the same highlight stay out
            // of the log.
            if (highlighted == lastLoggedIndex)
            {
                return;
            }
            lastLoggedIndex = highlighted;

            var sb = new System.Text.StringBuilder();
            sb.Append("[friend] index=").Append(highlighted)
              .Append(" selected=").Append(GameReflect.InvokeResult(controller, "GetFriendSelected", -1))
              .Append(" lit=").Append(ScanForLit(controller))
              .Append(" items=").Append(Count);

            var friends = GameReflect.GetList(controller, "mFriendsContainer");
            if (friends != null)
            {
                for (int i = 0; i < friends.Count; i++)
                {
                    var nameObject = GameReflect.GetMember(friends[i], "mName");
                    sb.Append(" [").Append(i).Append("]'")
                      .Append(GameReflect.TextOf(nameObject))
                      .Append("' drawn=").Append(GameReflect.IsVisible(nameObject));
                }
            }

            Log.Speech(sb.ToString());
        }

        /// <summary>
        /// Shares its scan with HighlightedIndexOn, but ignores the recorded index so the log can
        /// show when the two disagree.
        /// </summary>
        private static int ScanForLit(object uiController)
        {
            var friends = GameReflect.GetList(uiController, "mFriendsContainer");
            if (friends == null)
            {
                return -1;
            }

            for (int i = 0; i < friends.Count; i++)
            {
                if (GameReflect.IsVisible(GameReflect.GetMember(friends[i], "mHighlight")))
                {
                    return i;
                }
            }

            return -1;
        }

        #endregion

        #region Navigation

        // The cursor is moved here rather than by the base navigation.
        public override bool OwnsCursor => true;

        public override bool HorizontalNavigation => false;

        /// <summary>
        /// Left and right both arrive here because horizontal navigation is off; any negative
        /// direction moves back, zero or positive moves forward.
        /// </summary>
        protected override bool AdjustCurrent(int direction)
        {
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

        protected override void ApplySelection(int index)
        {
            var item = Current;
            if (controller == null || item == null)
            {
                return;
            }

            // Writes the game's own index, not the list position, since the lists differ when some
            // friends are hidden.
            GameReflect.Set(controller, "mCallAFriendHighlighted", item.GameIndex);
        }

        // Calling the friend is left to the game's own handling.
        protected override bool ActivateCurrent() => false;

        protected override void OnReset()
        {
            controller = null;
            lastLoggedIndex = -2;
        }

        #endregion

        #region Game state

        private int HighlightedIndex() => HighlightedIndexOn(controller);

        /// <summary>
        /// Where the highlight sits: the index the game records, or failing that the first
        /// friend whose highlight is drawn, or -1.
        /// </summary>
        private static int HighlightedIndexOn(object uiController)
        {
            // A recorded index of 0 or more wins; -1 from the game or from a failed read falls
            // through to the drawn highlights.
            int highlighted = GameReflect.Get(uiController, "mCallAFriendHighlighted", -1);
            if (highlighted >= 0)
            {
                return highlighted;
            }

            var friends = GameReflect.GetList(uiController, "mFriendsContainer");
            if (friends == null)
            {
                return -1;
            }

            for (int i = 0; i < friends.Count; i++)
            {
                if (GameReflect.IsVisible(GameReflect.GetMember(friends[i], "mHighlight")))
                {
                    return i;
                }
            }

            return -1;
        }

        protected override int DefaultStartIndex() => IndexOfGameIndex(HighlightedIndex());

        /// <summary>
        /// The position of the entry with the given game index, or 0 when no entry has it.
        /// </summary>
        private int IndexOfGameIndex(int gameIndex)
        {
            for (int i = 0; i < Items.Count; i++)
            {
                if (Items[i].GameIndex == gameIndex)
                {
                    return i;
                }
            }

            return 0;
        }

        private bool IsShowing(object uiController)
        {
            if (uiController == null)
            {
                return false;
            }

            // The panel is tweened; where the tween is present, its direction decides.
            var tween = GameReflect.GetMember(uiController, "mTweenCallAFriendChoice");
            // The tween's direction is used only when its mForward member can be read; a missing
            // tween or member falls through.
            if (tween != null && GameReflect.GetMember(tween, "mForward") != null)
            {
                return GameReflect.Get(tween, "mForward", false);
            }

            // Otherwise a highlighted friend, or the game's own answer, says so.
            if (HighlightedIndexOn(uiController) >= 0)
            {
                return true;
            }

            return GameReflect.InvokeResult(uiController, "IsInFriends", false);
        }

        #endregion
    }
}
