/*
 * Attaches hooks to the game's question, lifeline, pause, confirm, candidate, friend-picker,
 * result and load-screen methods, and turns each call into an update of a parallel screen, a
 * GameState field or a spoken line. Each handler first checks the instance's type by name, then
 * does its work inside a try that logs any exception instead of letting it reach the game. Hooks
 * pass state to each other through GameState: the lock-in hook stores the answer that the victory
 * hook repeats, and the friend highlight hooks store the name that the friend-answer hook speaks.
 * The two prefixes return whether the game's own move should still run, as GridNavigation decides,
 * and let it run on error.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Text;

namespace VI_Millionaire
{
    /// <summary>
    /// Hooks the question screen, lifelines, walk away, and the result steps.
    /// Every passthrough is wrapped - a throw here would otherwise propagate
    /// into the game and abort the code path that called it.
    /// </summary>
    internal static class GameplayPatches
    {
        // A latch, cleared when an answer phase starts, so each question
        // announces its lock-in only once.
        private static bool lockInAnnounced;

        /// <summary>
        /// The handler names passed as strings must match the method names below exactly, since the
        /// installer is given only the type and the name.
        /// </summary>
        public static void RegisterHooks(HookInstaller install)
        {
            InfoKeys.Register();

            install.Postfix("UIController", "Update", typeof(GameplayPatches), "OnControllerUpdate");

            // Answer phase.
            install.Postfix("AnswerStep", "StartStep", typeof(GameplayPatches), "OnAnswerPhaseStarted");
            // This is a prefix, so the decision on whether the game moves its answer highlight is
            // made before MoveInAnswer runs.
            install.Prefix("UIController", "MoveInAnswer", typeof(GameplayPatches), "LinearAnswerMove");
            // OnAnswerLockedIn speaks only when mAnswerSelected reads true and the per-question
            // latch is clear, so the call on its own is not enough to announce anything.
            install.Postfix("AnswerStep", "AnswerSelectionButton", typeof(GameplayPatches), "OnAnswerLockedIn");

            // Confirm popup.
            install.Postfix("UIController", "HighlightPopup", typeof(GameplayPatches), "OnConfirmHighlight");
            // ResetHighlightPopup is taken as the confirm popup closing.
            install.Postfix("UIController", "ResetHighlightPopup", typeof(GameplayPatches), "OnConfirmClosed");

            // Candidate picker (full sentence for every candidate question).
            install.Postfix("CandidateSelect", "StartStep", typeof(GameplayPatches), "OnCandidateStart");
            // Every info update of the candidate picker is forwarded, so the parallel screen
            // follows each candidate change.
            install.Postfix("CandidateSelect", "UpdateInfo", typeof(GameplayPatches), "OnCandidateChanged");

            // Pause menu.
            install.Postfix("UIController", "ActivatePause", typeof(GameplayPatches), "OnPauseOpened");
            install.Postfix("UIController", "DeactivatePause", typeof(GameplayPatches), "OnPauseClosed");

            // Each change of the pause highlight is passed on with the controller as the source of
            // its state.
            install.Postfix("UIController", "HighlightPause", typeof(GameplayPatches), "OnPauseHighlight");
            // "Call a Friend" picker. The hooks just open/refresh our parallel
            // menu - the game's own picker keeps running underneath.
            install.Postfix("UIController", "MoveInCallAFriend", typeof(GameplayPatches), "OnFriendHighlighted");
            // MoveInCallAFriend is hooked twice: the prefix decides whether the game's move runs,
            // and the postfix follows the highlight and remembers the lit friend.
            install.Prefix("UIController", "MoveInCallAFriend", typeof(GameplayPatches), "LinearFriendMove");
            // The two show methods share one handler, and a second call refreshes the menu that
            // the first one opened.
            install.Postfix("UIController", "CallAFriendFirstHighlighted", typeof(GameplayPatches), "OnFriendPickerShown");
            install.Postfix("UIController", "ShowCallAFriendChoice", typeof(GameplayPatches), "OnFriendPickerShown");
            // Both the normal hide and the quick hide close the parallel menu.
            install.Postfix("UIController", "HideCallAFriendChoice", typeof(GameplayPatches), "OnFriendPickerHidden");
            install.Postfix("UIController", "QuickHideCallAFriendChoice", typeof(GameplayPatches), "OnFriendPickerHidden");

            // Result step: defeat (with correct answer) / victory checkpoint.
            install.Postfix("StageResultStep", "StartDefeatResult", typeof(GameplayPatches), "OnDefeat");
            install.Postfix("StageResultStep", "StartVictorySingleResult", typeof(GameplayPatches), "OnVictory");
            install.Postfix("StageResultStep", "StartFinalVictoryResult", typeof(GameplayPatches), "OnFinalVictory");

            install.Postfix("WalkAwayStep", "StartStep", typeof(GameplayPatches), "OnWalkAway");
            // The two lifeline start hooks only raise pending flags in GameState, while the
            // friend-answer hook speaks directly.
            install.Postfix("LifelineStep", "StartFiftyFifty", typeof(GameplayPatches), "OnFiftyFiftyStarted");
            install.Postfix("LifelineStep", "StartPublic", typeof(GameplayPatches), "OnAudienceStarted");
            install.Postfix("LifelineStep", "CallAFriendAnswer", typeof(GameplayPatches), "OnFriendAnswered");
        }

        /// <summary>
        /// Forwards each controller Update to GameplayWatcher.Tick, and a throw from Tick is logged
        /// so that the game's own Update still completes.
        /// </summary>
        private static void OnControllerUpdate(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                GameplayWatcher.Tick(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnControllerUpdate", ex);
            }
        }

        /// <summary>
        /// Prefix for MoveInAnswer: true lets the game move its answer highlight and false asks the
        /// hook to skip it. It returns false when QuestionScreen or OnlineStandingsScreen wants the
        /// move suppressed, and true for a non-controller instance or on any exception, so the game
        /// keeps moving normally.
        /// </summary>
        private static bool LinearAnswerMove(object __instance)
        {
            try
            {
                if (!GameReflect.IsInstanceOf(__instance, "UIController"))
                {
                    return true;
                }
                if (GridNavigation.ShouldSuppress(QuestionScreen.Instance))
                {
                    return false;
                }
                // This point is reached only when QuestionScreen allows the move, so the standings
                // screen decides the remaining case.
                return !GridNavigation.ShouldSuppress(OnlineStandingsScreen.Instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.LinearAnswerMove", ex);
                return true;
            }
        }

        // Records the highlighted answer once the step reports it as selected,
        // and announces it once per question.
        internal static void OnAnswerLockedIn(object __instance)
        {
            if (!IsAnswerPhase(__instance))
            {
                return;
            }
            try
            {
                // When the latch is set, later calls within the same question return here, and the
                // latch is reset only by OnAnswerPhaseStarted.
                if (!GameReflect.Get(__instance, "mAnswerSelected", false)
                    || lockInAnnounced)
                {
                    return;
                }

                // A negative index means no answer is highlighted, and an index past the slot list
                // is rejected too, so answers[highlighted] below is always in range.
                int highlighted = Gameplay.HighlightedAnswer();
                if (highlighted < 0)
                {
                    return;
                }
                List<Gameplay.AnswerSlot> answers = Gameplay.Answers();
                if (highlighted >= answers.Count)
                {
                    return;
                }

                // The latch is set before the answer is described and spoken, so any further call
                // during this question stops at the check above.
                lockInAnnounced = true;
                string described = Gameplay.DescribeAnswer(answers[highlighted]);
                // The stored text is what OnVictory repeats after the correct-answer line.
                GameState.LockedInAnswer = described;
                Speech.Say(Loc.Format(Str.LockedIn, described), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnAnswerLockedIn", ex);
            }
        }

        internal static void OnAnswerPhaseStarted(object __instance)
        {
            if (!IsAnswerPhase(__instance))
            {
                return;
            }
            try
            {
                // Clearing the latch here is what allows the next question's lock-in to be
                // announced.
                lockInAnnounced = false;
                if (OnlineFlow.Active)
                {
                    // One diagnostic line per question, before the screen reads.
                    OnlineFlow.LogSnapshot("question");
                }
                // StartNewQuestion runs before the new question text and number are written to
                // GameState, and OpenOrRefresh runs only after both are stored.
                QuestionScreen.Instance.StartNewQuestion();
                GameState.QuestionText = Gameplay.QuestionText();
                GameState.QuestionNumber = Gameplay.QuestionNumber();
                QuestionScreen.Instance.OpenOrRefresh();
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnAnswerPhaseStarted", ex);
            }
        }

        private static void OnAudienceStarted(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LifelineStep"))
            {
                return;
            }
            try
            {
                // The flag only marks the audience lifeline as pending, and this hook speaks
                // nothing.
                GameState.AudiencePending = true;
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnAudienceStarted", ex);
            }
        }

        private static void OnPauseOpened(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // The controller is passed as the source the pause reader takes its state from.
                PauseScreen.Instance.Open(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnPauseOpened", ex);
            }
        }

        private static void OnConfirmHighlight(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // Each confirm highlight change is forwarded with the controller so the parallel
                // confirm screen can follow it.
                ConfirmScreen.Instance.OnHighlight(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnConfirmHighlight", ex);
            }
        }

        private static void OnConfirmClosed(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // The confirm screen is closed from the game's side, since the popup's highlight
                // was reset.
                ConfirmScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnConfirmClosed", ex);
            }
        }

        private static void OnCandidateStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "CandidateSelect"))
            {
                return;
            }
            // Instances that fail IsLive are ignored before the screen opens, while
            // OnCandidateChanged has no such check and forwards every update.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                CandidateSelectScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnCandidateStart", ex);
            }
        }

        private static void OnCandidateChanged(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "CandidateSelect"))
            {
                return;
            }
            try
            {
                CandidateSelectScreen.Instance.OnInfoUpdated(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnCandidateChanged", ex);
            }
        }

        private static void OnPauseHighlight(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                PauseScreen.Instance.OnHighlightChanged(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnPauseHighlight", ex);
            }
        }

        private static void OnPauseClosed(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // The pause reader is closed first, then the resumed line is spoken at high
                // priority.
                PauseScreen.Instance.CloseFromGame();
                Speech.Say(Loc.Get(Str.Resumed), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnPauseClosed", ex);
            }
        }

        private static void OnFriendHighlighted(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // The parallel menu follows the game's move first, and then the lit friend's name
                // is read from the controller.
                CallAFriendScreen.Instance.OnGameMoved(__instance);
                // Remember who's on screen before the player picks - the
                // answer announcement needs "<name> says ...".
                RememberFocusedFriend(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFriendHighlighted", ex);
            }
        }

        /// <summary>
        /// Prefix for MoveInCallAFriend: it returns false when CallAFriendScreen asks for
        /// suppression, so the game's move is skipped. Non-controller instances and exceptions
        /// return true, so the game's picker still moves.
        /// </summary>
        private static bool LinearFriendMove(object __instance)
        {
            try
            {
                if (!GameReflect.IsInstanceOf(__instance, "UIController"))
                {
                    return true;
                }
                return !GridNavigation.ShouldSuppress(CallAFriendScreen.Instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.LinearFriendMove", ex);
                return true;
            }
        }

        private static void OnFriendPickerShown(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // Both show hooks end here. Refreshing an already open menu is the expected case
                // for the second call. A friend is already lit, so it is remembered as on a move.
                CallAFriendScreen.Instance.OpenOrRefresh(__instance);
                // The name is read again here because a friend is already highlighted when the
                // picker appears.
                RememberFocusedFriend(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFriendPickerShown", ex);
            }
        }

        private static void OnFriendPickerHidden(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }
            try
            {
                // The parallel friend menu is closed from the game's side.
                CallAFriendScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFriendPickerHidden", ex);
            }
        }

        private static void RememberFocusedFriend(object controller)
        {
            // Scans mFriendsContainer in order and stores the mName text of the first container
            // whose mHighlight is visible. If the list is null or no highlight is visible,
            // GameState.FriendName keeps its earlier value. Example: with three containers where
            // only the second is lit, index 0 is skipped and index 1's name is stored.
            IList containers = GameReflect.GetList(controller, "mFriendsContainer");
            if (containers == null)
            {
                return;
            }
            for (int i = 0; i < containers.Count; i++)
            {
                object highlight = GameReflect.GetMember(containers[i], "mHighlight");
                if (GameReflect.IsVisible(highlight))
                {
                    GameState.FriendName = GameReflect.TextField(containers[i], "mName");
                    return;
                }
            }
        }

        private static void OnDefeat(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultStep"))
            {
                return;
            }
            try
            {
                // QuestionInProgress is cleared first, so a throw while building the text still
                // leaves it cleared.
                GameState.QuestionInProgress = false;
                StringBuilder sb = new StringBuilder();
                // The line is built as the wrong-answer text, then the correct answer if one is
                // found, then the guaranteed amount if one can be derived, with each part joined
                // by ". ".
                sb.Append(Loc.Get(Str.AnswerWrong));
                string correct = CorrectAnswerText();
                if (!string.IsNullOrEmpty(correct))
                {
                    sb.Append(". ").Append(Loc.Format(Str.CorrectAnswerWas, correct));
                }
                // On a defeat the guaranteed amount is the highest safe level below the question
                // played; without a known ladder order or a current rung nothing is claimed.
                string guaranteed = "", safe = "";
                List<Gameplay.Rung> rungs = Gameplay.Ladder();
                IList strip = GameReflect.GetList(Gameplay.Controller, "mSteps");
                // Walks the rungs in list order, remembers the text of the last rung whose
                // SafeLevelFlag is true, and stops at the current rung. Example: with rungs 0 to
                // 4, rung 1 safe and rung 3 current, guaranteed becomes rung 1's text. If rung 0
                // is current, if no rung is current, or if LadderOrderKnown is false, guaranteed
                // stays empty. A null flag does not count as safe.
                for (int i = 0; Gameplay.LadderOrderKnown && i < rungs.Count; i++)
                {
                    if (rungs[i].IsCurrent) { guaranteed = safe; break; }
                    if (LadderScreen.SafeLevelFlag(strip, rungs[i].Index) == true) safe = rungs[i].Text;
                }
                if (!string.IsNullOrEmpty(guaranteed))
                {
                    sb.Append(". ").Append(Loc.Format(Str.Guaranteed, guaranteed));
                }
                Speech.Say(sb.ToString(), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnDefeat", ex);
            }
        }

        private static void OnVictory(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultStep"))
            {
                return;
            }
            try
            {
                // The victory line joins the correct-answer text, the answer stored at lock-in and
                // the current prize spoken as guaranteed, and each empty part is dropped along
                // with its separator.
                GameState.QuestionInProgress = false;
                StringBuilder sb = new StringBuilder();
                sb.Append(Loc.Get(Str.AnswerCorrect));
                if (!string.IsNullOrEmpty(GameState.LockedInAnswer))
                {
                    sb.Append(". ").Append(GameState.LockedInAnswer);
                }
                string prize = Gameplay.CurrentPrize();
                if (!string.IsNullOrEmpty(prize))
                {
                    sb.Append(". ").Append(Loc.Format(Str.Guaranteed, prize));
                }
                Speech.Say(sb.ToString(), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnVictory", ex);
            }
        }

        // Shown from StageResultStep.StartFinalVictoryResult.
        private static void OnFinalVictory(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultStep"))
            {
                return;
            }
            try
            {
                GameState.QuestionInProgress = false;
                // An empty prize leaves only the correct-answer text in the Join, and otherwise
                // the top-prize line follows it.
                string prize = Gameplay.CurrentPrize();
                Speech.Say(
                    MenuHelper.Join(
                        Loc.Get(Str.AnswerCorrect),
                        string.IsNullOrEmpty(prize)
                            ? ""
                            : Loc.Format(Str.WonTopPrize, prize)),
                    SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFinalVictory", ex);
            }
        }

        private static void OnWalkAway(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "WalkAwayStep"))
            {
                return;
            }
            try
            {
                GameState.QuestionInProgress = false;
                // The walked-away text is always followed by a guaranteed line: the WalkAwayPrize
                // text when one exists, otherwise the guaranteed-nothing text.
                string prize = Gameplay.WalkAwayPrize();
                Speech.Say(
                    MenuHelper.Join(
                        Loc.Get(Str.WalkedAway),
                        string.IsNullOrEmpty(prize)
                            ? Loc.Get(Str.GuaranteedNothing)
                            : Loc.Format(Str.Guaranteed, prize)),
                    SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnWalkAway", ex);
            }
        }

        private static void OnFiftyFiftyStarted(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LifelineStep"))
            {
                return;
            }
            try
            {
                // The flag only marks fifty-fifty as pending, and this hook speaks nothing.
                GameState.FiftyFiftyPending = true;
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFiftyFiftyStarted", ex);
            }
        }

        private static void OnFriendAnswered(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LifelineStep"))
            {
                return;
            }
            try
            {
                // The friend's slot defaults to -1 when it can't be read, and a negative or
                // out-of-range slot ends the hook with nothing spoken. Example: a value of 2 with
                // four slots describes answers[2] and joins it with the certainty text.
                int answer = GameReflect.Get(__instance, "mCallAFriendValue", -1);
                List<Gameplay.AnswerSlot> answers = Gameplay.Answers();
                if (answer < 0 || answer >= answers.Count)
                {
                    return;
                }
                string described = Gameplay.DescribeAnswer(answers[answer]);
                string certainty = DescribeCertainty(GameReflect.GetMember(__instance, "mSurLevel"));
                // The joined answer is kept in GameState.FriendAnswer and is prefixed with the
                // name saved by RememberFocusedFriend when that name is not empty.
                GameState.FriendAnswer = MenuHelper.Join(described, certainty);
                Speech.Say(string.IsNullOrEmpty(GameState.FriendName)
                    ? GameState.FriendAnswer
                    : Loc.Format(Str.FriendSays, GameState.FriendName, GameState.FriendAnswer),
                    SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("GameplayPatches.OnFriendAnswered", ex);
            }
        }

        // mSurLevel is an enum member read via GetMember; its name decides
        // the spoken certainty.
        private static string DescribeCertainty(object certainty)
        {
            if (certainty == null)
            {
                return "";
            }
            // A null member, or any enum name other than the three below, gives an empty
            // certainty.
            switch (certainty.ToString())
            {
                case "certain": return Loc.Get(Str.CertaintySure);
                case "moyen": return Loc.Get(Str.CertaintyFairly);
                case "passur": return Loc.Get(Str.CertaintyUnsure);
                default: return "";
            }
        }

        // Both the offline AnswerStep and the online AnswerOnline step count
        // as the answer phase.
        private static bool IsAnswerPhase(object instance)
        {
            // Both answer-phase handlers accept either step type, so the latch is reset by
            // whichever step starts the question.
            return GameReflect.IsInstanceOf(instance, "AnswerStep")
                || GameReflect.IsInstanceOf(instance, "AnswerOnline");
        }

        // The displayed text of the correct slot, or "" if it can't be found.
        internal static string CorrectAnswerText()
        {
            // This follows the same bounds rule as lock-in: a negative index, or one past the slot
            // list, returns an empty string, and OnDefeat then leaves out the correct-answer part.
            int correct = Gameplay.CorrectAnswerIndex();
            if (correct < 0)
            {
                return "";
            }
            List<Gameplay.AnswerSlot> answers = Gameplay.Answers();
            if (correct >= answers.Count)
            {
                return "";
            }
            return Gameplay.DescribeAnswer(answers[correct]);
        }
    }

    /// <summary>Reads the loading screen when the game shows it and closes the reader when it hides.</summary>
    internal static class LoadScreenPatches
    {
        public static void RegisterHooks(HookInstaller install)
        {
            // LoadScreen has several DisplayLoadScreen overloads; the extra
            // argument tells HookInstaller which one to hook.
            install.Postfix("LoadScreen", "DisplayLoadScreen", typeof(LoadScreenPatches), "OnLoadScreenShown", 1);
            install.Postfix("LoadScreen", "HideLoadScreen", typeof(LoadScreenPatches), "OnLoadScreenHidden");
        }

        private static void OnLoadScreenShown(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LoadScreen"))
            {
                return;
            }
            try
            {
                // Each time the load screen is shown, the reader opens, or refreshes if it is
                // already open, from the LoadScreen instance.
                LoadScreenReader.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("LoadScreenPatches.OnLoadScreenShown", ex);
            }
        }

        private static void OnLoadScreenHidden(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LoadScreen"))
            {
                return;
            }
            try
            {
                // The reader is closed from the game's side when the load screen hides.
                LoadScreenReader.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("LoadScreenPatches.OnLoadScreenHidden", ex);
            }
        }
    }
}
