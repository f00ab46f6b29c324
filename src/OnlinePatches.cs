/*
 * Turns the game's online UI calls into speech and into updates of the mod's own lobby, standings
 * and leaderboard screens. RegisterHooks binds each game method, by type and method name, to a
 * handler in this class, except the two answer-phase hooks, which go to GameplayPatches. Every
 * handler first checks that the instance is of the expected game type and returns silently if not.
 * It then does its work inside a try block that logs any exception under its own name, so a
 * failure is not passed back into the game's call. Screen events drive singleton screens through
 * open, refresh, move and close calls. Answer results clear GameState.QuestionInProgress and speak
 * directly.
 */
using System;
using System.Reflection;

namespace VI_Millionaire
{
    // Announces the multiplayer side of the game: the lobby, answer results, match events, the standings
    // and the leaderboard.
    internal static class OnlinePatches
    {
        /// <summary>
        /// Handler names are plain strings, so renaming a handler here needs the matching string
        /// changed too; the compiler won't catch a mismatch.
        /// </summary>
        public static void RegisterHooks(HookInstaller install)
        {
            // OnlineFacts is registered before any hook below is installed.
            OnlineFacts.Register();

            install.Postfix("UIController", "OnlineShowLobby", typeof(OnlinePatches), "OnLobbyShown");
            install.Postfix("UIController", "OnlineHideLobby", typeof(OnlinePatches), "OnLobbyHidden");
            install.Postfix("UIController", "OnlineUpdateLobbyPlayerCountText", typeof(OnlinePatches), "OnLobbyCountChanged");
            install.Postfix("UIController", "OnlineUpdateIntroCountDownText", typeof(OnlinePatches), "OnIntroCountdown");

            // The online answer phase uses the handlers in GameplayPatches rather than handlers of
            // its own in this class.
            install.Postfix("AnswerOnline", "StartStep", typeof(GameplayPatches), "OnAnswerPhaseStarted");
            install.Postfix("AnswerOnline", "AnswerSelectionButton", typeof(GameplayPatches), "OnAnswerLockedIn");

            // Each result variant of StageResultOnline gets its own handler: the player's right or
            // wrong answer, or the spectator's view.
            install.Postfix("StageResultOnline", "SetRightAnswer", typeof(OnlinePatches), "OnRightAnswer");
            install.Postfix("StageResultOnline", "SetWrongAnswer", typeof(OnlinePatches), "OnWrongAnswer");
            install.Postfix("StageResultOnline", "SetSpectatorAnswer", typeof(OnlinePatches), "OnSpectatorAnswer");

            install.Postfix("UIController", "OnlineShowSuddenDeathMessage", typeof(OnlinePatches), "OnSuddenDeath");
            install.Postfix("UIController", "OnlineUpdatePlayerLostText", typeof(OnlinePatches), "OnPlayersLost");
            install.Postfix("UIController", "OnlineShowDisconnectedMessage", typeof(OnlinePatches), "OnDisconnected");
            install.Postfix("UIController", "OnlineShowSpectateLegend", typeof(OnlinePatches), "OnSpectating");

            install.Postfix("UIController", "OnlineShowScore", typeof(OnlinePatches), "OnScoreShown");
            install.Postfix("UIController", "OnlineHideScore", typeof(OnlinePatches), "OnScoreHidden");
            install.Postfix("UIController", "OnlineUpdatePlayerScoreTable", typeof(OnlinePatches), "OnScoreTableUpdated");
            install.Postfix("UIController", "OnlineMoveSelectedPlayer", typeof(OnlinePatches), "OnScoreboardMoved");

            install.Postfix("MenuOnlineNotAvailable", "StartStep", typeof(OnlinePatches), "OnOnlineUnavailable");

            install.Postfix("MenuLeaderboard", "StartStep", typeof(OnlinePatches), "OnLeaderboardStart");
            // Both the load-success method and the page-change method go to OnLeaderboardLoaded,
            // which reports a page change to the leaderboard screen.
            install.Postfix("MenuLeaderboard", "Succeded", typeof(OnlinePatches), "OnLeaderboardLoaded");
            install.Postfix("MenuLeaderboard", "SetNewPage", typeof(OnlinePatches), "OnLeaderboardLoaded");
            install.Postfix("MenuLeaderboard", "FailToLoad", typeof(OnlinePatches), "OnLeaderboardFailed");
            // Stepping up, stepping down and jumping to the player's own position are all reported
            // as the same move event.
            install.Postfix("MenuLeaderboard", "MoveUp", typeof(OnlinePatches), "OnLeaderboardMoved");
            install.Postfix("MenuLeaderboard", "MoveDown", typeof(OnlinePatches), "OnLeaderboardMoved");
            install.Postfix("MenuLeaderboard", "SetToPlayerPosition", typeof(OnlinePatches), "OnLeaderboardMoved");
            install.Postfix("MenuLeaderboard", "FinishStep", typeof(OnlinePatches), "OnLeaderboardFinished");
        }

        // --- Lobby -----------------------------------------------------

        private static void OnLobbyShown(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineLobbyScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                // The exception is logged and swallowed, so a fault in the mod's screen does not
                // pass back into the game's OnlineShowLobby.
                Log.Exception("OnlinePatches.OnLobbyShown", ex);
            }
        }

        private static void OnLobbyHidden(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineLobbyScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLobbyHidden", ex);
            }
        }

        private static void OnLobbyCountChanged(object __instance, object[] __args)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                int count;
                // Skips the update when the first argument yields no count, for example null or
                // text with no digits, so the lobby screen is never given a made-up zero.
                if (!TryReadCount(__args, out count))
                {
                    return;
                }

                OnlineLobbyScreen.Instance.OnPlayerCountChanged(__instance, count);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLobbyCountChanged", ex);
            }
        }

        private static void OnIntroCountdown(object __instance, object[] __args)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                int seconds;
                if (!TryReadCount(__args, out seconds))
                {
                    return;
                }

                // A countdown of zero or below is not spoken, so for the values 3, 2, 1, 0 only
                // the first three are announced, each at high priority.
                if (seconds <= 0)
                {
                    return;
                }

                Speech.Say(Loc.Format(Str.StartingIn, seconds), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnIntroCountdown", ex);
            }
        }

        // --- Answers ---------------------------------------------------

        private static void OnRightAnswer(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultOnline"))
            {
                return;
            }

            try
            {
                // QuestionInProgress is cleared before speaking, so the flag is reset even if
                // building or speaking the message throws.
                GameState.QuestionInProgress = false;
                // Joins the correct-answer phrase with the answer the player locked in, as held in
                // GameState.LockedInAnswer.
                Speech.Say(MenuHelper.Join(Loc.Get(Str.AnswerCorrect), GameState.LockedInAnswer), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnRightAnswer", ex);
            }
        }

        private static void OnWrongAnswer(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultOnline"))
            {
                return;
            }

            try
            {
                GameState.QuestionInProgress = false;

                System.Text.StringBuilder sb = new System.Text.StringBuilder();
                sb.Append(Loc.Get(Str.AnswerWrong));

                // The correct answer is appended only when GameplayPatches can supply its text;
                // otherwise the player hears just the wrong-answer phrase.
                string correct = GameplayPatches.CorrectAnswerText();
                if (!string.IsNullOrEmpty(correct))
                {
                    sb.Append(". ").Append(Loc.Format(Str.CorrectAnswerWas, correct));
                }

                Speech.Say(sb.ToString(), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnWrongAnswer", ex);
            }
        }

        // A spectating player still hears the correct answer.
        private static void OnSpectatorAnswer(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "StageResultOnline"))
            {
                return;
            }

            try
            {
                GameState.QuestionInProgress = false;

                string correct = GameplayPatches.CorrectAnswerText();
                // With no correct text there is nothing to say, so the spectator hears nothing for
                // this question, although the question flag above is still cleared.
                if (string.IsNullOrEmpty(correct))
                {
                    return;
                }

                // Normal priority, unlike the high priority used for a player's own right or wrong
                // result.
                Speech.Say(Loc.Format(Str.CorrectAnswerWas, correct), SpeechPriority.Normal);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnSpectatorAnswer", ex);
            }
        }

        // --- Match state -----------------------------------------------

        private static void OnSuddenDeath(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineFlow.AnnounceSuddenDeath();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnSuddenDeath", ex);
            }
        }

        private static void OnPlayersLost(object __instance, object[] __args)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                int count;
                // The number of eliminated players comes from the first argument through
                // TryReadCount; if it can't be read, nothing is announced.
                if (!TryReadCount(__args, out count))
                {
                    return;
                }

                OnlineFlow.AnnounceEliminations(count);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnPlayersLost", ex);
            }
        }

        private static void OnDisconnected(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineFlow.AnnounceDisconnected();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnDisconnected", ex);
            }
        }

        private static void OnSpectating(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineFlow.AnnounceSpectating();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnSpectating", ex);
            }
        }

        // --- Standings -------------------------------------------------

        private static void OnScoreShown(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineStandingsScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnScoreShown", ex);
            }
        }

        private static void OnScoreHidden(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                OnlineStandingsScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnScoreHidden", ex);
            }
        }

        private static void OnScoreTableUpdated(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                // Passes the updated table to the standings screen; this handler makes no open
                // check of its own, unlike OnScoreboardMoved below.
                OnlineStandingsScreen.Instance.RefreshFromGame(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnScoreTableUpdated", ex);
            }
        }

        private static void OnScoreboardMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "UIController"))
            {
                return;
            }

            try
            {
                // Opens the standings when the game's score table is active but the screen is not open yet.
                if (!ScreenStack.IsOpen(OnlineStandingsScreen.Instance))
                {
                    // OnlineScoreActive is invoked on the game's controller by name, and only a
                    // true result opens the screen. A selection move while no score table is
                    // active therefore stays silent.
                    if (!GameReflect.InvokeResult<bool>(__instance, "OnlineScoreActive", false))
                    {
                        return;
                    }

                    // On this call, opening the screen takes the place of the move report;
                    // OnGameMoved runs only when the screen was already open.
                    OnlineStandingsScreen.Instance.OpenOrRefresh(__instance);
                    return;
                }

                OnlineStandingsScreen.Instance.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnScoreboardMoved", ex);
            }
        }

        // --- No connection ---------------------------------------------

        private static void OnOnlineUnavailable(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuOnlineNotAvailable"))
            {
                return;
            }

            try
            {
                // Speaks the unavailable message followed by the reason from UnavailableReason.
                // Any reflection failure while reading the reason is caught by this try.
                Speech.Say(MenuHelper.Join(Loc.Get(Str.OnlineUnavailable), UnavailableReason()), SpeechPriority.High);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnOnlineUnavailable", ex);
            }
        }

        // Why the connection failed, in words a player can do something about.
        private static string UnavailableReason()
        {
            // Reads the game's static checker instance and its fail state by name. The state is
            // matched on its ToString text, which gives the same result for an enum value and for
            // a string.
            object checker = GameReflect.GetStatic<object>("OnlineChecker", "sInstance");
            object state = GameReflect.GetMember(checker, "mFailState");
            if (state == null)
            {
                // No fail state gives an empty reason, and so does NONE below.
                return "";
            }

            switch (state.ToString())
            {
                case "NO_INTERNET":
                    return Loc.Get(Str.OnlineNoInternet);
                case "TIMEOUT":
                    return Loc.Get(Str.OnlineTimeout);
                case "NONE":
                    return "";
            }

            // Any other state name gets the generic error text, so a state not listed here still
            // produces a message.
            return Loc.Get(Str.OnlineOtherError);
        }

        // --- Leaderboard -----------------------------------------------

        private static void OnLeaderboardStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuLeaderboard"))
            {
                return;
            }

            try
            {
                LeaderboardScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLeaderboardStart", ex);
            }
        }

        private static void OnLeaderboardLoaded(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuLeaderboard"))
            {
                return;
            }

            try
            {
                LeaderboardScreen.Instance.OnPageChanged(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLeaderboardLoaded", ex);
            }
        }

        private static void OnLeaderboardFailed(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuLeaderboard"))
            {
                return;
            }

            try
            {
                LeaderboardScreen.Instance.OnLoadFailed(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLeaderboardFailed", ex);
            }
        }

        private static void OnLeaderboardMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuLeaderboard"))
            {
                return;
            }

            try
            {
                // Receives up, down and jump-to-player moves alike, as registered above.
                LeaderboardScreen.Instance.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLeaderboardMoved", ex);
            }
        }

        private static void OnLeaderboardFinished(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuLeaderboard"))
            {
                return;
            }

            try
            {
                LeaderboardScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("OnlinePatches.OnLeaderboardFinished", ex);
            }
        }

        // Reads a count from the first argument: an int, a float, or else the first run of digits in its text.
        private static bool TryReadCount(object[] args, out int count)
        {
            // count is set to zero first, so every false return leaves it at 0; int.TryParse also
            // sets it to 0 when it fails.
            count = 0;
            if (args == null || args.Length == 0 || args[0] == null)
            {
                return false;
            }

            object value = args[0];
            if (value is int)
            {
                // An int is taken as it is, negatives included.
                count = (int)value;
                return true;
            }

            if (value is float)
            {
                // Floats are rounded, not truncated. Math.Round rounds halves to the even
                // neighbour, so 2.5 gives 2, 3.5 gives 4 and 2.7 gives 3.
                count = (int)Math.Round((float)value);
                return true;
            }

            string text = value.ToString();
            System.Text.StringBuilder digits = new System.Text.StringBuilder();
            // Collects the first run of digits and stops at the first non-digit after it. For
            // example, "12/20 players" gives "12". "-5" gives 5, because the sign is not a digit
            // and is skipped.
            for (int i = 0; i < text.Length; i++)
            {
                if (char.IsDigit(text[i]))
                {
                    digits.Append(text[i]);
                }
                else if (digits.Length > 0)
                {
                    break;
                }
            }

            // int.TryParse rejects a run too long for an int, such as eleven nines, so that case
            // returns false with count 0.
            return digits.Length > 0 && int.TryParse(digits.ToString(), out count);
        }
    }
}
