using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// Spoken key list, queued line by line through Speech.Say.
    /// </summary>
    public static class HelpText
    {
        public static void Speak()
        {
            // High priority, so the list is not held up behind an announcement
            // already sitting in the queue.
            Speech.Say(Loc.Get(Str.HelpTitle), SpeechPriority.High);

            // Screen specific reminders first, so the keys for the screen on
            // top are heard even if the player cuts the list off.
            AccessScreen top = ScreenStack.Top;
            if (top != null)
            {
                // The screen name is spoken before its extra keys so the player knows which screen
                // the reminders belong to.
                Speech.Say(top.Name, SpeechPriority.Normal);
                foreach (string line in top.ExtraKeyHelp)
                {
                    // Null or empty lines are skipped so that no blank utterance is queued.
                    if (!string.IsNullOrEmpty(line))
                    {
                        Speech.Say(line, SpeechPriority.Normal);
                    }
                }
            }

            // After the title and the screen part, the general groups follow in a fixed order and
            // the list ends with HelpEnd.
            Speech.Say(Loc.Get(Str.HelpNavigation), SpeechPriority.Normal);
            Speech.Say(Loc.Get(Str.HelpGlobal), SpeechPriority.Normal);
            Speech.Say(Loc.Get(Str.HelpGameplay), SpeechPriority.Normal);
            Speech.Say(Loc.Get(Str.HelpOnline), SpeechPriority.Normal);
            Speech.Say(Loc.Get(Str.HelpEnd), SpeechPriority.Normal);
        }

        /// <summary>
        /// This returns the general groups only. Unlike Speak it has no screen-specific lines and
        /// no closing HelpEnd line.
        /// </summary>
        public static IEnumerable<string> Lines()
        {
            yield return Loc.Get(Str.HelpTitle);
            yield return Loc.Get(Str.HelpNavigation);
            yield return Loc.Get(Str.HelpGlobal);
            yield return Loc.Get(Str.HelpGameplay);
            yield return Loc.Get(Str.HelpOnline);
        }
    }
}
