/*
 * Polls the game each tick and turns changes in its state into screens opening or closing and into
 * speech. Tick runs the watchers in a fixed order. Most of them compare what Gameplay reports now
 * with what they stored last time and act only when it differs, so each open or close happens once
 * per change. The audience vote and timer instead work through GameState values shared with the
 * key handlers. Reset puts every remembered value back to its starting state.
 */
using System.Collections.Generic;
using System.Text;
using UnityEngine;

namespace VI_Millionaire
{
    public static class GameplayWatcher
    {
        /// <summary>
        /// Last non-empty question text seen; an empty read leaves it unchanged.
        /// </summary>
        private static string lastQuestion = "";
        private static int lastAnswerHighlight = -1;
        private static int lastLifelineHighlight = -1;

        private static bool lastPyramidShowing;
        private static bool lastLifelineContext;
        private static bool lastConfirmShowing;
        private static string lastAudienceSnapshot = "";
        /// <summary>
        /// Number of consecutive ticks the audience snapshot has stayed the same.
        /// </summary>
        private static int audienceStableFrames;
        private const int AudienceStableFrames = 12;

        public static void Reset()
        {
            lastQuestion = "";
            lastPyramidShowing = false;
            lastLifelineContext = false;
            lastConfirmShowing = false;
            lastAnswerHighlight = -1;
            lastLifelineHighlight = -1;
            lastAudienceSnapshot = "";
            audienceStableFrames = 0;
            OnlineFacts.Reset();
        }

        /// <summary>
        /// Returns at once without a controller, so nothing is compared or remembered outside a
        /// game.
        /// </summary>
        public static void Tick(object controller)
        {
            if (controller == null) return;

            WatchQuestion();
            WatchConfirmPopup(controller);
            WatchLifelineContext(controller);
            WatchLadderOverlay(controller);
            WatchGameHighlights();
            WatchAudience();
            WatchTimer();
            OnlineFacts.Tick();
        }

        private static void WatchQuestion()
        {
            string question = Gameplay.QuestionText();
            if (!string.IsNullOrEmpty(question)) lastQuestion = question;

            if (ScreenStack.IsOpen(QuestionScreen.Instance))
                QuestionScreen.Instance.CheckRemovals();
        }

        /// <summary>
        /// Opens the confirm screen when the game's popup appears and closes it when the popup
        /// goes. At each change it logs the popup tween, alpha, drawn state and mInYes for
        /// diagnosis.
        /// </summary>
        private static void WatchConfirmPopup(object controller)
        {
            bool open = ConfirmScreen.Instance.IsShowingFor(controller);
            if (open == lastConfirmShowing) return;
            lastConfirmShowing = open;

            object group = GameReflect.GetMember(controller, "mPopupCanvasGroup");
            object tween = GameReflect.GetMember(controller, "mPopupTween");
            Log.Speech("[confirm] showing=" + open
                + " forward=" + GameReflect.Get(tween, "mForward", false)
                + " running=" + GameReflect.InvokeResult(tween, "IsRunning", false)
                + " alpha=" + GameReflect.Get(group, "alpha", -1f)
                + " drawn=" + GameReflect.IsVisible(group)
                + " inYes=" + GameReflect.Get(controller, "mInYes", false)
                + " open=" + ScreenStack.IsOpen(ConfirmScreen.Instance));
            if (open) ConfirmScreen.Instance.OnHighlight(controller);
            else ConfirmScreen.Instance.CloseFromGame();
        }

        private static void WatchLifelineContext(object controller)
        {
            bool context = Gameplay.InLifelineContext();
            if (context == lastLifelineContext) return;
            lastLifelineContext = context;

            if (context) LifelineScreen.Instance.OpenOrRefresh();
            else if (ScreenStack.IsOpen(LifelineScreen.Instance))
                ScreenStack.Close(LifelineScreen.Instance, false);
        }

        /// <summary>
        /// The game's PyramidShowing result drives LadderScreen. Showing opens it at the current
        /// rung with its announcement deferred; hiding closes it if it is open.
        /// </summary>
        private static void WatchLadderOverlay(object controller)
        {
            bool showing = GameReflect.InvokeResult(controller, "PyramidShowing", false);
            if (showing == lastPyramidShowing) return;
            lastPyramidShowing = showing;

            if (showing) LadderScreen.Instance.OpenAtCurrentRung(false);
            else if (ScreenStack.IsOpen(LadderScreen.Instance))
                ScreenStack.Close(LadderScreen.Instance, false);
        }

        /// <summary>
        /// Passes each change of the game's highlight to the matching open screen; the question
        /// screen is also told whether it is on top.
        /// </summary>
        private static void WatchGameHighlights()
        {
            int answer = Gameplay.HighlightedAnswer();
            if (answer != lastAnswerHighlight)
            {
                lastAnswerHighlight = answer;
                if (ScreenStack.IsOpen(QuestionScreen.Instance))
                    QuestionScreen.Instance.FollowGameHighlight(
                        ScreenStack.Top == QuestionScreen.Instance);
            }

            int lifeline = Gameplay.HighlightedLifeline();
            if (lifeline != lastLifelineHighlight)
            {
                lastLifelineHighlight = lifeline;
                if (ScreenStack.IsOpen(LifelineScreen.Instance))
                    LifelineScreen.Instance.FollowGameHighlight();
            }
        }

        /// <summary>
        /// Waits until the vote tiles read the same for AudienceStableFrames ticks in a row. A new
        /// snapshot resets the count, and the twelfth unchanged tick after it stores the result and
        /// clears AudiencePending, so this runs once per vote. It then speaks the vote if
        /// AutoReadAudience is on.
        /// </summary>
        private static void WatchAudience()
        {
            if (!GameState.AudiencePending) return;

            List<string> results = Gameplay.AudienceResult();
            if (results.Count == 0) return;

            string snapshot = string.Join("|", results.ToArray());
            if (snapshot != lastAudienceSnapshot)
            {
                lastAudienceSnapshot = snapshot;
                audienceStableFrames = 0;
                return;
            }

            if (++audienceStableFrames < AudienceStableFrames) return;

            GameState.AudiencePending = false;
            GameState.AudienceResult.Clear();
            GameState.AudienceResult.AddRange(results);

            if (!AccessSettings.AutoReadAudience) return;
            Speech.Say(DescribeAudience(results), SpeechPriority.High);
        }

        /// <summary>
        /// Joins the localized heading and each entry with ". ".
        /// </summary>
        public static string DescribeAudience(List<string> results)
        {
            StringBuilder line = new StringBuilder();
            line.Append(Loc.Get(Str.AudienceVote));
            for (int i = 0; i < results.Count; i++)
                line.Append(". ").Append(results[i]);

            return line.ToString();
        }

        private static readonly int[] TimerThresholds = new int[] { 30, 20, 15, 10, 5, 4, 3, 2, 1 };

        /// <summary>
        /// Speaks a warning when the timer reaches a threshold, once per threshold. For example, 10
        /// is spoken, a second read of 10 is silent, 9 passes without speech and 5 is spoken. A
        /// jump back up to 30, as on a new question, clears the remembered 5, so 30 is spoken.
        /// </summary>
        private static void WatchTimer()
        {
            if (!AccessSettings.AnnounceTimer) return;

            if (!GameState.QuestionInProgress)
            {
                GameState.LastAnnouncedSecond = -1;
                return;
            }

            int seconds = Gameplay.SecondsRemaining();
            // No readable timer also clears the remembered second, so the next threshold reached
            // is spoken.
            if (seconds < 0) { GameState.LastAnnouncedSecond = -1; return; }

            if (seconds > GameState.LastAnnouncedSecond && GameState.LastAnnouncedSecond >= 0)
                GameState.LastAnnouncedSecond = -1;

            for (int i = 0; i < TimerThresholds.Length; i++)
            {
                int threshold = TimerThresholds[i];
                if (seconds != threshold) continue;
                if (GameState.LastAnnouncedSecond == threshold) return;

                GameState.LastAnnouncedSecond = threshold;
                Speech.Say(Loc.Format(Str.TimeAlmostUp, threshold), SpeechPriority.Low);
                return;
            }
        }
    }
}
