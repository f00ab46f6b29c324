using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// The credits roll, read line by line for as long as the reader cares to stay.
    ///
    /// The game holds the whole roll in one text field; each non-empty line becomes an entry.
    /// </summary>
    public sealed class CreditsScreen : AccessScreen
    {
        public static readonly CreditsScreen Instance = new CreditsScreen();

        #region State

        // Typed loosely on purpose: the member names are read as strings.
        private object host;

        #endregion

        #region Construction

        private CreditsScreen()
        {
        }

        #endregion

        #region Membership

        public override string Name => Loc.Get(Str.Credits);

        public override bool StillValid => GameReflect.IsLive(host);

        public override bool OwnsCursor => true;

        public override bool ClosesOnBack => false;

        public override System.Collections.Generic.IEnumerable<string> ExtraKeyHelp
        {
            get
            {
                yield return "Up and down read the credits one line at a time";
                yield return "Home and End jump to the start and the end. Escape leaves";
            }
        }

        #endregion

        #region Opening and closing

        public void OpenOrRefresh(object menuCredit)
        {
            host = menuCredit;

            if (ScreenStack.IsOpen(this))
            {
                Refresh();
                return;
            }

            ScreenStack.Push(this, startIndex: -1);
        }

        /// <summary>
        /// Called when the game fills in the roll, which may happen after the screen has opened.
        /// </summary>
        public void OnPopulated(object menuCredit)
        {
            host = menuCredit;

            if (!ScreenStack.IsOpen(this))
            {
                OpenOrRefresh(menuCredit);
                return;
            }

            // Announce once the roll first fills in.
            int before = Count;
            // The count before the refresh tells whether the roll was empty until now.
            Refresh();
            // Announces only when the roll goes from empty to filled, so later refreshes do not
            // repeat the opening.
            if (before == 0 && Count > 0)
            {
                AnnounceOpen();
            }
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

            string text = GameReflect.TextField(host, "mCredit");
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // One entry per non-empty line of the credits text.
            string[] lines = text.Replace("\r\n", "\n").Replace('\r', '\n').Split('\n');
            for (int i = 0; i < lines.Length; i++)
            {
                string line = MenuHelper.Clean(lines[i]);
                if (string.IsNullOrEmpty(line))
                {
                    continue;
                }

                // The tag and game index keep the raw line number, so skipped blank lines leave
                // gaps between entries.
                Items.Add(new AccessItem { Label = line, Tag = i, GameIndex = i });
            }
        }

        protected override void AnnounceOpen()
        {
            if (Count == 0)
            {
                Speech.Say(MenuHelper.Join(Name, Loc.Get(Str.NoItems)), SpeechPriority.High);
                return;
            }

            Speech.Say(MenuHelper.Join(Name, DescribeCurrent()), SpeechPriority.High);
        }

        #endregion

        #region Dispatch

        protected override void ApplySelection(int index)
        {
            // Nothing in the game depends on where the cursor here has got to.
        }

        protected override void OnReset()
        {
            host = null;
        }

        #endregion
    }
}
