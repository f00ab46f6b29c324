using System.Collections.Generic;
using UnityEngine;

namespace VI_Millionaire
{
    // The interstitial between screens. Its real message is the tip under the artwork, and the
    // prompt to continue once the game is ready. Each tip is announced once, quietly, while it is up.
    public sealed class LoadScreenReader : AccessScreen
    {
        public static readonly LoadScreenReader Instance = new LoadScreenReader();
        private LoadScreenReader()
        {
        }

        private object host;
        /// <summary>
        /// Set once the ready prompt is spoken, so it is said once per load screen.
        /// </summary>
        private bool continueAnnounced;
        // Set while the screen is reopened quietly, so it does not announce itself again.
        private bool suppressOpenAnnounce;
        /// <summary>
        /// The last tip spoken; an unchanged tip is not repeated.
        /// </summary>
        private string lastTip = "";

        public override string Name
        {
            get { return Loc.Get(Str.Loading); }
        }

        public override bool StillValid
        {
            // Fails as soon as the game hides its load screen, not only when the object goes away.
            get { return GameReflect.Alive(host) && IsShowing(); }
        }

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
            get { yield return "Space repeats the current tip"; }
        }

        public void OpenOrRefresh(object loadScreen)
        {
            host = loadScreen;
            // Cleared on every open, so the next load screen's tip and prompt are spoken even if
            // identical to the last.
            lastTip = "";
            continueAnnounced = false;
            if (ScreenStack.IsOpen(this))
            {
                Refresh(false);
                return;
            }
            ScreenStack.Push(this, -1);
        }

        // Opens the reader again, without announcing it, when the game's load screen is still up.
        public void ReopenIfShowing()
        {
            object shown = GameReflect.GetStatic<object>("LoadScreen", "sInstance", null);
            if (!MenuFlow.IsShowing(shown))
            {
                return;
            }
            host = shown;
            lastTip = "";
            continueAnnounced = false;
            if (ScreenStack.IsOpen(this))
            {
                // Already open: the cleared state lets Tick speak the tip and prompt afresh
                // without reopening.
                return;
            }
            suppressOpenAnnounce = true;
            try
            {
                ScreenStack.Push(this, -1);
            }
            finally
            {
                // Cleared in finally, so a failed push cannot leave every later open silent.
                suppressOpenAnnounce = false;
            }
        }

        public void CloseFromGame()
        {
            lastTip = "";
            continueAnnounced = false;
            if (!ScreenStack.IsOpen(this))
            {
                return;
            }
            ScreenStack.Close(this, false);
        }

        // No widget to drive a cursor from; the watcher calls this each pass to catch whichever
        // changes first -- the prompt going green or the tip being written.
        public override void Tick()
        {
            if (host == null)
            {
                return;
            }
            // The prompt is checked before the tip, so when both arrive in one pass the
            // high-priority prompt is queued first.
            AnnounceReadyToContinue();
            AnnounceNewTip();
        }

        private void AnnounceReadyToContinue()
        {
            if (continueAnnounced)
            {
                return;
            }
            if (!GameReflect.Get<bool>(host, "mCanNext", false))
            {
                return;
            }
            continueAnnounced = true;
            Speech.Say(Loc.Get(Str.PressAnyKey), SpeechPriority.High);
        }

        private void AnnounceNewTip()
        {
            if (!AccessSettings.AnnounceLoadingTips)
            {
                return;
            }
            string tip = GameReflect.TextField(host, "mTipsText");
            // An empty tip is never spoken and does not clear the last one.
            if (string.IsNullOrEmpty(tip) || tip == lastTip)
            {
                return;
            }
            lastTip = tip;
            // Low priority: it can wait a breath, and must not cut in over the prompt or anything else.
            Speech.Say(tip, SpeechPriority.Low);
        }

        // Exposed as a single list item for Home / End, Page Up / Page Down and reading back.
        public override void Rebuild()
        {
            Items.Clear();
            if (host == null)
            {
                return;
            }
            string tip = GameReflect.TextField(host, "mTipsText");
            if (string.IsNullOrEmpty(tip))
            {
                return;
            }
            // A single item at most; no tip leaves the list empty.
            Items.Add(new AccessItem { Label = tip, Tag = "tip", GameIndex = 0 });
        }

        // The open announcement is skipped while the screen is reopened quietly.
        protected override void AnnounceOpen()
        {
            if (suppressOpenAnnounce)
            {
                return;
            }
            Speech.Say(Name, SpeechPriority.High);
        }

        // Reads the screen's name, the tip and, once the game will move on, the prompt.
        public override void AnnounceContext()
        {
            AccessItem item = Current;
            Speech.Say(MenuHelper.Join(
                Name,
                item == null ? "" : item.Label,
                GameReflect.Get<bool>(host, "mCanNext", false) ? ContinuePrompt() : ""), SpeechPriority.High);
        }

        // Space repeats the tip as it stands now.
        public override void DescribeInFull()
        {
            Refresh(false);
            AnnounceContext();
        }

        // The prompt the screen ends with.
        private string ContinuePrompt()
        {
            return Loc.Get(Str.PressAnyKey);
        }

        // Cleared for the next load screen.
        protected override void OnReset()
        {
            host = null;
            lastTip = "";
            continueAnnounced = false;
        }

        // Checked live: the game may hide its load screen at any time.
        private bool IsShowing()
        {
            return MenuFlow.IsShowing(host);
        }
    }
}
