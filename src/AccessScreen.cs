using System;
using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The single shape every accessible screen shares: a flat list of rows, a
    // cursor, typeahead, and a key handler.
    public abstract class AccessScreen
    {
        // =====================================================================
        // State
        //
        // Subclasses fill this in Rebuild.
        protected List<AccessItem> Items = new List<AccessItem>();
        /// <summary>
        /// Kept within 0..Count-1 through Clamp on open, move and refresh; Current returns null on
        /// an empty list.
        /// </summary>
        private int selectedIndex = 0;
        private readonly TypeaheadSearchHelper typeahead = new TypeaheadSearchHelper();
        private bool isActive = false;

        // Every screen is known to the stack from its creation, so a scene change resets it and
        // the screen dump can list it.
        protected AccessScreen()
        {
            ScreenStack.Register(this);
        }

        public abstract string Name { get; }

        // Rebuild the item list from game state. Called when the screen opens and
        // when it is refreshed. Must tolerate being called early (before the game
        // has finished loading) by yielding an empty list.
        public abstract void Rebuild();

        /// <summary>
        /// Read by ScreenStack.PruneInvalid each tick to drop screens whose game state is gone.
        /// </summary>
        public virtual bool StillValid => true;

        public bool IsActive => isActive;
        public int Count => Items == null ? 0 : Items.Count;
        public int SelectedIndex
        {
            get { return selectedIndex; }
            protected set { selectedIndex = value; }
        }

        public AccessItem Current
        {
            get
            {
                if (Items == null || selectedIndex < 0 || selectedIndex >= Items.Count) return null;
                return Items[selectedIndex];
            }
        }

        // Exposed so a screen can coordinate its own search state with the game it
        // fronts.
        protected TypeaheadSearchHelper Typeahead => typeahead;

        // Per-screen opt-out, for lists where searching means nothing.
        // AccessSettings.Typeahead is the global kill switch on top of this, and
        // short lists below AccessSettings.TypeaheadMinItems never search.
        public virtual bool SupportsTypeahead => AccessSettings.Typeahead
            && !(Count < AccessSettings.TypeaheadMinItems);

        // A screen that sets this takes the arrow keys: Up/Down move the cursor and
        // Left/Right adjust the current row. With HorizontalNavigation set as well,
        // Left/Right move the cursor instead and Up/Down are left alone.
        public virtual bool OwnsCursor => false;

        public virtual bool HorizontalNavigation => false;

        // Whether BACKSPACE closes the focused screen. A screen that actually uses
        // BACKSPACE (an editable save name, for instance) overrides this to false.
        public virtual bool ClosesOnBack => true;

        // Extra keys the screen handles in HandleKey, announced after the standard
        // set. An overriding screen concatenates:
        //   foreach (string s in base.ExtraKeyHelp) yield return s;
        //   yield return "ENTER, opens the option.";
        public virtual IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield break;
            }
        }

        // Hook for screens that must mirror the selection into the game. Called
        // BEFORE the post-move announcement, and never from Rebuild.
        protected virtual void ApplySelection(int index)
        {
        }

        /// <summary>
        /// A disabled row still counts as handled, so Enter on it is never passed to the game.
        /// </summary>
        protected virtual bool ActivateCurrent()
        {
            AccessItem item = Current;
            if (item == null) return false;
            if (!item.Enabled)
            {
                Speech.Say(
                    MenuHelper.Join(item.Label,
                        string.IsNullOrEmpty(item.DisabledReason) ? Loc.Get(Str.Unavailable) : item.DisabledReason),
                    SpeechPriority.High);
                return true;
            }
            // A display-only row returns false, leaving Enter for the game.
            if (item.Activate == null) return false;
            item.Activate();
            return true;
        }

        protected virtual bool AdjustCurrent(int direction)
        {
            return false;
        }

        // =====================================================================
        // Lifecycle
        // =====================================================================

        public void Open()
        {
            Open(-1);
        }

        // Override to open on the row that matches current game state instead of row 0.
        protected virtual int DefaultStartIndex()
        {
            return 0;
        }

        public void Open(int startIndex)
        {
            // A throwing Rebuild leaves an empty list, so the screen still opens and says it has
            // no items.
            try { Rebuild(); }
            catch (Exception e)
            {
                Log.Exception(Name + ".Rebuild", e);
                Items = new List<AccessItem>();
            }

            // A negative start index, as from Open(), asks the screen for its default row.
            if (startIndex < 0)
            {
                try { startIndex = DefaultStartIndex(); }
                catch (Exception e) { Log.Exception(Name + ".DefaultStartIndex", e); startIndex = 0; }
            }

            // Clamp keeps the cursor in range even if the default index exceeds the rebuilt list.
            selectedIndex = MenuHelper.Clamp(startIndex, Count);
            isActive = true;
            typeahead.ClearSearch();
            OnOpened();

            // Speech queued before opening is dropped so the new screen's name is heard first.
            Speech.DiscardPending();
            AnnounceOpen();
        }

        public void Close()
        {
            // Closing twice runs OnClosed only once.
            if (!isActive) return;
            isActive = false;
            selectedIndex = 0;
            typeahead.ClearSearch();
            try { OnClosed(); }
            catch (Exception e) { Log.Exception(Name + ".OnClosed", e); }
            // Items replaced rather than cleared, so a list a subclass still references is not
            // emptied under it.
            Items = new List<AccessItem>();
        }

        public virtual void Tick()
        {
        }

        protected virtual void OnOpened()
        {
        }

        protected virtual void OnClosed()
        {
        }

        // Called when the game does something that invalidates this screen entirely
        // (a new save is loaded, say).
        public void Reset()
        {
            // Unlike Close, this skips OnClosed and runs even when inactive, since the game state
            // behind the screen is no longer valid.
            isActive = false;
            selectedIndex = 0;
            typeahead.ClearSearch();
            Items = new List<AccessItem>();
            OnReset();
        }

        protected virtual void OnReset()
        {
        }

        // =====================================================================
        // Announcement
        // =====================================================================

        // Screen name, the current row, and a search hint where typeahead applies.
        protected virtual void AnnounceOpen()
        {
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.Normal);
                return;
            }

            // The search hint is spoken only where letters will actually search.
            string searchHint = SupportsTypeahead ? Loc.Get(Str.TypeToSearch) : "";
            Speech.Say(MenuHelper.Join(Name, DescribeCurrent(), searchHint), SpeechPriority.Normal);
        }

        public virtual string DescribeCurrent()
        {
            AccessItem item = Current;
            if (item == null) return Loc.Get(Str.NoItems);

            string described = item.Describe(selectedIndex, Count);
            if (!typeahead.HasActiveSearch) return described;

            // While filtering, the match context stands in for the position.
            string body = MenuHelper.Join(
                string.IsNullOrEmpty(item.Value) ? item.Label : item.Label + ": " + item.Value,
                item.Status);
            return MenuHelper.Join(body, typeahead.DescribeMatches());
        }

        // The post-move announcement.
        public virtual void AnnounceCurrent(SpeechPriority priority = SpeechPriority.Normal)
        {
            Speech.Say(DescribeCurrent(), priority);
        }

        public virtual void AnnounceAll()
        {
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.Normal);
                return;
            }

            Speech.Say(Name, SpeechPriority.Normal);
            for (int i = 0; i < Items.Count; i++)
            {
                AccessItem item = Items[i];
                if (item == null) continue;
                Speech.Say(MenuHelper.Join(
                    string.IsNullOrEmpty(item.Value) ? item.Label : item.Label + ": " + item.Value,
                    item.Status), SpeechPriority.Normal);
            }
        }

        // Where am I and what is selected.
        public virtual void AnnounceContext()
        {
            Speech.Say(MenuHelper.Join(Name, DescribeCurrent()), SpeechPriority.Normal);
        }

        // =====================================================================
        // Movement
        // =====================================================================

        public void MoveTo(int index, bool announce = true)
        {
            // An empty list makes this a no-op, so ApplySelection is never called with an
            // out-of-range index.
            if (Count == 0) return;

            int target = MenuHelper.Clamp(index, Count);
            selectedIndex = target;

            // ApplySelection runs before the announcement so what is spoken reflects the game
            // after the move; its failure is logged and the move still stands.
            try { ApplySelection(target); }
            catch (Exception e) { Log.Exception(Name + ".ApplySelection", e); }

            if (announce)
            {
                AnnounceCurrent(SpeechPriority.Normal);
            }
        }

        public void MoveNext()
        {
            if (Count == 0)
            {
                Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.Normal);
                return;
            }

            // Jump to the next match rather than to the adjacent row.
            if (typeahead.HasActiveSearch && !typeahead.HasNoMatches)
            {
                int match = typeahead.GetNextMatch(selectedIndex);
                if (match >= 0)
                {
                    MoveTo(match);
                    return;
                }
            }

            int next = MenuHelper.SelectNext(selectedIndex, Count);
            // SelectNext returns the same index at the end, meaning the list does not wrap; the
            // end is announced with the current row.
            if (next == selectedIndex)
            {
                Speech.Say(MenuHelper.Join(Loc.Get(Str.EndOfList), DescribeCurrent()), SpeechPriority.Normal);
                return;
            }
            MoveTo(next);
        }

        public void MovePrevious()
        {
            if (Count == 0)
            {
                Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.Normal);
                return;
            }

            if (typeahead.HasActiveSearch && !typeahead.HasNoMatches)
            {
                int match = typeahead.GetPreviousMatch(selectedIndex);
                if (match >= 0)
                {
                    MoveTo(match);
                    return;
                }
            }

            int previous = MenuHelper.SelectPrevious(selectedIndex, Count);
            if (previous == selectedIndex)
            {
                Speech.Say(MenuHelper.Join(Loc.Get(Str.StartOfList), DescribeCurrent()), SpeechPriority.Normal);
                return;
            }
            MoveTo(previous);
        }

        // =====================================================================
        // Keys
        // =====================================================================

        // Screens with unusual needs override HandleKey.
        public virtual bool HandleKey(AccessKey key)
        {
            if (!isActive) return false;

            // An active search takes Escape and Backspace first.
            if (key.Code == KeyCode.Escape && typeahead.HasActiveSearch)
            {
                typeahead.ClearSearchAndAnnounce();
                return true;
            }

            if (key.Code == KeyCode.Backspace && typeahead.HasActiveSearch)
            {
                int newIndex;
                // A Backspace that shortens the search to a match moves there; otherwise the
                // current row is repeated so the key is never silent.
                if (typeahead.ProcessBackspace(MenuHelper.LabelsOf(Items), out newIndex) && newIndex >= 0)
                {
                    MoveTo(newIndex);
                }
                else
                {
                    AnnounceCurrent();
                }
                return true;
            }

            if (key.Plain)
            {
                switch (key.Code)
                {
                    case KeyCode.UpArrow:
                        if (OwnsCursor && !HorizontalNavigation)
                        {
                            MovePrevious();
                            return true;
                        }
                        break;
                    case KeyCode.DownArrow:
                        if (OwnsCursor && !HorizontalNavigation)
                        {
                            MoveNext();
                            return true;
                        }
                        break;
                    case KeyCode.LeftArrow:
                        if (!OwnsCursor) break;
                        if (HorizontalNavigation)
                        {
                            MovePrevious();
                            return true;
                        }
                        // Adjusting returns the subclass's answer, so a row that cannot adjust
                        // lets Left and Right through to the game.
                        return AdjustCurrent(-1);
                    case KeyCode.RightArrow:
                        if (!OwnsCursor) break;
                        if (HorizontalNavigation)
                        {
                            MoveNext();
                            return true;
                        }
                        return AdjustCurrent(1);
                    case KeyCode.Home:
                        // Home, End and Space are taken even on screens that do not own the
                        // cursor.
                        MoveTo(MenuHelper.JumpToFirst());
                        return true;
                    case KeyCode.End:
                        MoveTo(MenuHelper.JumpToLast(Count));
                        return true;
                    case KeyCode.Space:
                        DescribeInFull();
                        return true;
                }

                if (key.IsEnter)
                {
                    return ActivateCurrent();
                }
            }

            // Type-ahead last, so bound keys do not search.
            if (SupportsTypeahead && key.Plain && key.IsLetterOrDigit)
            {
                int newIndex;
                if (typeahead.ProcessCharacterInput(key.Character, MenuHelper.LabelsOf(Items), out newIndex))
                {
                    if (newIndex >= 0)
                    {
                        MoveTo(newIndex);
                    }
                }
                else
                {
                    // No match is spoken, not silent.
                    Speech.Say(Loc.Format(Str.NoMatchesFor, typeahead.LastFailedSearch), SpeechPriority.Normal);
                }
                // A letter is consumed even with no match, so type-ahead keys never reach the
                // game.
                return true;
            }

            return false;
        }

        // Re-align the cursor with the game after the game itself moved. Clears
        // search and never writes back.
        //
        // Key on the underlying game index, NOT the item label — many screens render
        // terse number labels, which makes label matching ambiguous.
        public void FollowGameIndex(int gameIndex, bool announce = true)
        {
            if (!isActive || Items == null) return;
            for (int i = 0; i < Items.Count; i++)
            {
                // The first item with that game index wins; rows with the default -1 match only a
                // requested -1.
                if (Items[i] != null && Items[i].GameIndex == gameIndex)
                {
                    // Already on the row: nothing changes and nothing is spoken, so repeated game
                    // notifications stay quiet.
                    if (i == selectedIndex) return;
                    selectedIndex = i;
                    typeahead.ClearSearch();
                    if (announce)
                    {
                        AnnounceCurrent();
                    }
                    return;
                }
            }
        }

        // Space — the current row with its Detail included.
        public virtual void DescribeInFull()
        {
            AccessItem item = Current;
            if (item == null)
            {
                Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.Normal);
                return;
            }
            Speech.Say(item.DescribeInFull(selectedIndex, Count), SpeechPriority.High);
        }

        // Rebuild, but keep the cursor on the same item rather than the same index.
        public void Refresh(bool announce = false)
        {
            if (!isActive) return;

            // Captured before Rebuild replaces Items.
            object currentTag = Current != null ? Current.Tag : null;
            int fallback = selectedIndex;

            try { Rebuild(); }
            catch (Exception e) { Log.Exception(Name + ".Rebuild", e); return; }

            int found = -1;
            if (currentTag != null)
            {
                for (int i = 0; i < Items.Count; i++)
                {
                    if (Items[i] != null && Equals(Items[i].Tag, currentTag)) { found = i; break; }
                }
            }

            // Item not found, or no Tag: the old index is kept, clamped into the new count, for
            // example index 9 in a list that shrank to 5 becomes 4.
            selectedIndex = MenuHelper.Clamp(found >= 0 ? found : fallback, Count);

            if (announce)
            {
                AnnounceCurrent();
            }
        }

        // =====================================================================
        // Diagnostics
        // =====================================================================

        public virtual string Dump()
        {
            System.Text.StringBuilder sb = new System.Text.StringBuilder();
            sb.AppendLine("Screen: " + Name);
            sb.AppendLine("Items: " + Count + ", cursor at " + selectedIndex);
            for (int i = 0; i < Count; i++)
            {
                AccessItem item = Items[i];
                sb.Append(i == selectedIndex ? " > " : "   ");
                // Disabled rows are marked so they can be told apart in the dump.
                sb.AppendLine(item == null ? "(null)" : item.ToString() + (item.Enabled ? "" : "  [disabled]"));
            }
            return sb.ToString();
        }
    }
}
