using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// What the hooks have learned about the question being played, kept for the info keys and the
    /// result announcements.
    /// </summary>
    public static class GameState
    {
        public static string QuestionText = "";
        public static int QuestionNumber;
        public static bool QuestionInProgress;
        public static string LockedInAnswer = "";
        public static string FriendName = "";
        public static string FriendAnswer = "";
        public static string HostAdvice = "";
        public static bool AudiencePending;
        public static readonly List<string> AudienceResult = new List<string>();
        public static bool FiftyFiftyPending;
        public static readonly List<string> RemovedAnswers = new List<string>();
        public static int LastAnnouncedSecond = -1;

        /// <summary>A new question is in play; the hints and removals of the last one no longer apply.</summary>
        public static void NewQuestion()
        {
            Reset();
            QuestionInProgress = true;
        }

        /// <summary>The letters the 50:50 took away, or "" when none were.</summary>
        public static string DescribeRemoved()
        {
            if (RemovedAnswers.Count == 0) return "";
            return Loc.Format(Str.AnswerRemoved, string.Join(", ", RemovedAnswers.ToArray()));
        }

        public static void Reset()
        {
            QuestionText = "";
            QuestionNumber = 0;
            QuestionInProgress = false;
            LockedInAnswer = "";
            FriendName = "";
            FriendAnswer = "";
            HostAdvice = "";
            AudiencePending = false;
            AudienceResult.Clear();
            FiftyFiftyPending = false;
            RemovedAnswers.Clear();
            LastAnnouncedSecond = -1;
        }
    }
}
