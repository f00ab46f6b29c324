using System;
using System.Collections;
using UnityEngine;

namespace VI_Millionaire
{
    // The main menu: Play, Language, Settings and the rest.
    public sealed class MainMenuScreen : AccessScreen
    {
        public static readonly MainMenuScreen Instance = new MainMenuScreen();
        private MainMenuScreen()
        {
        }

        private object host;
        private int lastHiddenAnnounced = -1;

        public override string Name
        {
            get { return "Main menu"; }
        }

        public override bool StillValid
        {
            get { return GameReflect.IsLive(host); }
        }

        public override bool ClosesOnBack
        {
            get { return false; }
        }

        // Opens the menu when the game switches to it, or refreshes the option set if it is already on
        // screen.
        public void OpenOrRefresh(object mainMenu, bool fromStart = false)
        {
            host = mainMenu;
            // Only when the menu is already on top is it refreshed; open but covered, it is pushed
            // again.
            if (ScreenStack.Top == this)
            {
                Refresh(false);
                return;
            }
            if (fromStart)
            {
                // Entering from Start replaces the screen beneath it rather than stacking on top.
                ScreenStack.Replace(this, -1);
                return;
            }
            ScreenStack.Push(this, -1);
        }

        // The store entry's menu value.
        private static bool IsDlc(object menuValue)
        {
            // Compared by the value's text, so it works whatever type the game uses for menu
            // values.
            return menuValue != null && menuValue.ToString() == "DLC";
        }

        // Hides the store entry: the game's own hider first, then, when the entry is last, the
        // navigable length is cut so the game's cursor cannot reach it.
        public void HideAdditionalContent()
        {
            if (host == null)
            {
                return;
            }
            bool hideCalled = GameReflect.Invoke(host, "HideDLCButton");
            int declared = GameReflect.Get<int>(host, "mMainMenuContainerLenght", -1);
            int navigable = declared;
            int dlcIndex = LastDlcIndex();
            // The length is cut only when the store entry is the last container and there are at
            // least two, so no other entry is lost.
            if (declared > 1 && dlcIndex == declared - 1
                && GameReflect.Set(host, "mMainMenuContainerLenght", dlcIndex))
            {
                navigable = dlcIndex;
                // A highlight at or past the new end is moved back to the first entry, so the
                // game's cursor is not left on the hidden one.
                if (GameReflect.Get<int>(host, "mFirstHighlighted", 0) >= navigable)
                {
                    GameReflect.Set(host, "mFirstHighlighted", 0);
                }
            }
            // The log line is written only when verbose logging is on.
            if (!AccessSettings.VerboseLogging)
            {
                return;
            }
            Log.Speech("[menu] HideDLCButton called=" + hideCalled + " dlcIndex=" + dlcIndex
                       + " navigable length " + declared + " -> " + navigable);
        }

        // The index of the DLC store entry, reading the container data rather than assuming it is last.
        private int LastDlcIndex()
        {
            IList containers = GameReflect.GetList(host, "mMainMenuContainers");
            if (containers == null)
            {
                return -1;
            }
            // Searched from the end, so the last store entry is found.
            for (int i = containers.Count - 1; i >= 0; i--)
            {
                if (IsDlc(GameReflect.GetMember(containers[i], "mValue")))
                {
                    return i;
                }
            }
            return -1;
        }

        // Each container holds a menu value and a text; the value itself says which option it is,
        // so nothing is guessed from position.
        public override void Rebuild()
        {
            Items.Clear();
            if (host == null)
            {
                return;
            }
            IList containers = GameReflect.GetList(host, "mMainMenuContainers");
            if (containers == null)
            {
                return;
            }
            for (int i = 0; i < containers.Count; i++)
            {
                object container = containers[i];
                object value = GameReflect.GetMember(container, "mValue");
                string label = GameReflect.TextField(container, "mtxt");
                if (string.IsNullOrEmpty(label))
                {
                    label = MenuHelper.Humanize(value);
                }
                if (string.IsNullOrEmpty(label))
                {
                    continue;
                }
                // The store entry is left out of the readable list.
                if (IsDlc(value))
                {
                    continue;
                }
                // The tag is the menu value where there is one, else the label.
                Items.Add(new AccessItem { Label = label, Tag = value ?? label, GameIndex = i });
            }
        }

        // The reader's focus moves the game's highlight to the same entry.
        protected override void ApplySelection(int index)
        {
            AccessItem item = Current;
            if (item == null || host == null)
            {
                return;
            }
            // The game's own index is written, since the store entry is missing from this list and
            // positions may differ.
            GameReflect.Set(host, "mFirstHighlighted", item.GameIndex);
        }

        // The game moved its own selection -- nothing is taken, so the reader follows along silently
        // and, when the entry it landed on is hidden, says so.
        public void OnGameMoved(object mainMenu)
        {
            host = mainMenu;
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            int index = CurrentGameIndex();
            for (int i = 0; i < Items.Count; i++)
            {
                // The game's index matches a listed entry, so the reader follows it; otherwise it
                // landed on one left out.
                if (Items[i] == null || Items[i].GameIndex != index)
                {
                    continue;
                }
                // Back on a reachable entry: let the next trip to the hidden one be heard.
                lastHiddenAnnounced = -1;
                FollowGameIndex(index, true);
                return;
            }
            AnnounceHiddenEntry(index);
        }

        // One line for the store entry while it is hidden, then nothing: the navigation repeats on
        // every press, and the reason does not change while it stands.
        private void AnnounceHiddenEntry(int gameIndex)
        {
            if (gameIndex == lastHiddenAnnounced)
            {
                return;
            }
            // Only the store entry is announced as hidden; any other unlisted index stays silent.
            object container = GameReflect.GetListItem(host, "mMainMenuContainers", gameIndex);
            if (container == null || !IsDlc(GameReflect.GetMember(container, "mValue")))
            {
                return;
            }
            lastHiddenAnnounced = gameIndex;
            string label = GameReflect.TextField(container, "mtxt");
            Speech.Say(MenuHelper.Join(
                label,
                Loc.Get(Str.DeadEndPanel)), SpeechPriority.High);
        }

        protected override void OnReset()
        {
            host = null;
            lastHiddenAnnounced = -1;
        }

        // The game's highlighted index.
        private int CurrentGameIndex()
        {
            return GameReflect.Get<int>(host, "mFirstHighlighted", 0);
        }

        // Start on the entry the game has highlighted.
        protected override int DefaultStartIndex()
        {
            // A highlighted index not in the list falls back to the first entry.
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
            return 0;
        }
    }
}
