/*
 * Global keys that speak game facts on demand. Register adds Handle to the router's context
 * handlers, and Handle returns true when it used the key. Alt+M is tested first; after that only
 * plain keys go on, and letters and digits are left to a top screen that supports typeahead. Each
 * fact handler consumes its key even when nothing is available and speaks the reason instead.
 */
using UnityEngine;

namespace VI_Millionaire
{
    public static class InfoKeys
    {
        public static void Register()
        {
            AccessRouter.ContextHandlers.Add(Handle);
        }

        private static bool Handle(AccessKey key)
        {
            if (key.Code == KeyCode.M && key.Alt && !key.Control && !key.Shift)
                return Balance();

            if (!key.Plain) return false;

            AccessScreen top = ScreenStack.Top;
            // Returning false lets a typeahead screen receive letters such as R or L as typed text
            // rather than as commands.
            if (key.IsLetterOrDigit && top != null && top.SupportsTypeahead) return false;

            switch (key.Code)
            {
                case KeyCode.R: return RepeatQuestion();
                case KeyCode.N: return QuestionNumber();
                case KeyCode.L: return Ladder();
                case KeyCode.M: return PlayingFor();
                case KeyCode.W: return WalkAway();
                case KeyCode.J: return Lifelines();
                case KeyCode.P: return Audience();
                case KeyCode.T: return TimeRemaining();
                case KeyCode.I: return CandidateBiography();
                default: return false;
            }
        }

        // Alt+M speaks the shop balance.
        private static bool Balance()
        {
            // Only an open MenuShop is read. Without one, or when its balance is blank, NoItems is
            // spoken.
            object shop = GameReflect.FindActive("MenuShop");
            string balance = shop == null ? "" : Gameplay.Balance(shop);

            Speech.Say(string.IsNullOrEmpty(balance)
                ? Loc.Get(Str.NoItems)
                : Loc.Format(Str.Balance, balance), SpeechPriority.High);
            return true;
        }

        private static bool RepeatQuestion()
        {
            if (!Gameplay.InGame) { NotHere(Str.NoQuestion); return true; }

            if (AccessSettings.VerboseLogging) Log.Speech("[key] R repeat question");

            // Refreshes the question screen's content first, so that AnnounceBoard speaks the
            // current board.
            QuestionScreen.Instance.Refresh(false);
            QuestionScreen.Instance.AnnounceBoard();
            return true;
        }

        /// <summary>
        /// Speaks a question position such as 3 of 15. A zero from either call, which includes a
        /// ladder that could not be sorted, is reported as no question.
        /// </summary>
        private static bool QuestionNumber()
        {
            int number = Gameplay.QuestionNumber();
            int size = Gameplay.LadderSize();

            if (number <= 0 || size <= 0) { NotHere(Str.NoQuestion); return true; }

            Speech.Say(Loc.Get(Str.Question) + " " +
                Loc.Format(Str.PositionOf, number, size), SpeechPriority.High);
            return true;
        }

        private static bool Ladder()
        {
            if (!Gameplay.InGame) { NotHere(Str.LadderEmpty); return true; }

            LadderScreen.Instance.Toggle();
            return true;
        }

        /// <summary>The prize the player is playing for.</summary>
        private static bool PlayingFor()
        {
            string prize = Gameplay.CurrentPrize();
            if (string.IsNullOrEmpty(prize)) { NotHere(Str.LadderEmpty); return true; }

            Speech.Say(Loc.Format(Str.PlayingFor, prize), SpeechPriority.High);
            return true;
        }

        private static bool WalkAway()
        {
            if (!Gameplay.InGame) { NotHere(Str.LadderEmpty); return true; }

            // A blank prize is spoken as "guaranteed nothing"; this covers both the lowest rung
            // and a ladder that could not be sorted.
            string guaranteed = Gameplay.WalkAwayPrize();
            Speech.Say(string.IsNullOrEmpty(guaranteed)
                ? Loc.Get(Str.GuaranteedNothing)
                : Loc.Format(Str.Guaranteed, guaranteed), SpeechPriority.High);
            return true;
        }

        private static bool Lifelines()
        {
            if (!Gameplay.InGame) { NotHere(Str.LifelineNone); return true; }

            LifelineScreen.AnnounceAvailability();
            return true;
        }

        /// <summary>
        /// Speaks every stored help result in turn: the audience vote, then the friend's answer,
        /// then the host's advice. NoAudienceResults is spoken only when none of them is stored.
        /// </summary>
        private static bool Audience()
        {
            bool announced = false;

            if (GameState.AudienceResult.Count > 0)
            {
                Speech.Say(GameplayWatcher.DescribeAudience(GameState.AudienceResult), SpeechPriority.High);
                announced = true;
            }

            if (!string.IsNullOrEmpty(GameState.FriendAnswer))
            {
                Speech.Say(Loc.Format(Str.FriendSays, GameState.FriendName, GameState.FriendAnswer), SpeechPriority.Normal);
                announced = true;
            }

            if (!string.IsNullOrEmpty(GameState.HostAdvice))
            {
                Speech.Say(GameState.HostAdvice, SpeechPriority.Normal);
                announced = true;
            }

            if (!announced) NotHere(Str.NoAudienceResults);
            return true;
        }

        private static bool TimeRemaining()
        {
            int seconds = Gameplay.SecondsRemaining();
            // -1 from SecondsRemaining means no timer could be read.
            Speech.Say(seconds < 0 ? Loc.Get(Str.NoTimer) : Loc.Format(Str.TimeRemaining, seconds),
                SpeechPriority.High);
            return true;
        }

        private static bool CandidateBiography()
        {
            AccessScreen top = ScreenStack.Top;
            // Works only when the candidate selection screen is on top; anywhere else it speaks
            // NoItems.
            if (top == null || top != CandidateSelectScreen.Instance) { NotHere(Str.NoItems); return true; }

            top.DescribeInFull();
            return true;
        }

        private static void NotHere(Str reason)
        {
            Speech.Say(Loc.Get(reason), SpeechPriority.High);
        }
    }
}
