using System;
using System.Collections.Generic;
using System.Text;

namespace VI_Millionaire
{
    /// <summary>
    /// Pure text and navigation helpers with no Unity dependency. Keeping this free of game
    /// references means it is safe to reason about, and it is the single place where properties,
    /// sliders, menu text and answer letters are turned into the strings a blind player hears.
    /// </summary>
    public static class MenuHelper
    {
        /// <summary>
        /// Returns the position part of an announcement, or an empty string when position
        /// announcements are disabled.
        /// </summary>
        public static string FormatPosition(int index, int total)
        {
            // Checked before the range, so a disabled setting always yields an empty string
            // whatever the count.
            if (!AccessSettings.AnnouncePosition) return "";
            // With no items there is no meaningful "of N", so nothing is said rather than "1 of
            // 0".
            if (total <= 0) return "";

            // The index is zero based and the spoken position one based: index 2 of 5 reads as 3
            // of 5.
            return Loc.Format(Str.PositionOf, index + 1, total);
        }

        /// <summary>Joins non empty parts, adding a full stop where a part does not already end in punctuation.</summary>
        public static string Join(params string[] parts)
        {
            if (parts == null) return "";

            var sb = new StringBuilder();
            foreach (var part in parts)
            {
                if (string.IsNullOrEmpty(part)) continue;

                var trimmed = part.Trim();
                if (trimmed.Length == 0) continue;

                // A separator is added only between parts, so skipped empty parts never leave a
                // stray full stop or leading space.
                if (sb.Length > 0)
                {
                    var last = sb[sb.Length - 1];
                    // Only the last character already written is checked, so "Score: 10" joined
                    // with "Rank 2" gives "Score: 10. Rank 2", while "Ready!" joined with "Go"
                    // gives "Ready! Go".
                    if (last != '.' && last != ',' && last != ':' && last != '!' && last != '?')
                        sb.Append('.');
                    sb.Append(' ');
                }

                sb.Append(trimmed);
            }
            return sb.ToString();
        }

        /// <summary>Next index, wrapping or stopping at the end according to the wrap setting.</summary>
        public static int SelectNext(int currentIndex, int count)
        {
            // An empty list always answers 0, so callers must still check the count before
            // indexing.
            if (count <= 0) return 0;

            if (currentIndex < count - 1) return currentIndex + 1;

            // At the last item the index either wraps to 0 or stays put; with count 5 and index 4
            // this gives 0 or 4.
            return AccessSettings.WrapNavigation ? 0 : currentIndex;
        }

        /// <summary>Previous index, wrapping or stopping at the start according to the wrap setting.</summary>
        public static int SelectPrevious(int currentIndex, int count)
        {
            if (count <= 0) return 0;

            if (currentIndex > 0) return currentIndex - 1;

            // At the first item the index either wraps to the last or stays at 0; with count 5
            // this gives 4 or 0.
            return AccessSettings.WrapNavigation ? count - 1 : currentIndex;
        }

        public static int JumpToFirst() { return 0; }
        public static int JumpToLast(int count) { return count > 0 ? count - 1 : 0; }

        /// <summary>Keeps an index inside the valid range, used after a screen's contents change under it.</summary>
        public static int Clamp(int index, int count)
        {
            // Returns 0 for an empty list as well, so the result is a valid index only when count
            // is above zero.
            if (count <= 0) return 0;
            if (index < 0) return 0;
            if (index >= count) return count - 1;
            return index;
        }

        /// <summary>Letter for a zero based answer index, A B C D and then falls back to numbers.</summary>
        public static string AnswerLetter(int index)
        {
            switch (index)
            {
                case 0: return "A";
                case 1: return "B";
                case 2: return "C";
                case 3: return "D";
                default:
                    // Beyond D the number is one based, so index 4 reads "5"; a negative index
                    // gives an empty string.
                    return index >= 0 ? (index + 1).ToString() : "";
            }
        }

        /// <summary>
        /// Turns a raw enum or identifier into something readable, converting underscores and
        /// splitting words at case changes.
        /// </summary>
        public static string Humanize(object value)
        {
            if (value == null) return "";

            var raw = value.ToString();
            if (string.IsNullOrEmpty(raw)) return "";

            // Hyphens and underscores both become word breaks, so "MAIN_MENU" and "main-menu" are
            // treated alike.
            raw = raw.Replace('_', ' ').Replace('-', ' ');

            var sb = new StringBuilder(raw.Length + 8);
            bool newWord = true;
            bool previousLowerOrDigit = false;

            for (int i = 0; i < raw.Length; i++)
            {
                char c = raw[i];
                if (c == ' ')
                {
                    // Runs of separators collapse to one space, and a leading separator adds
                    // nothing.
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
                    newWord = true;
                    previousLowerOrDigit = false;
                    continue;
                }

                // A capital after a lowercase letter or digit starts a new word, so
                // "QuestionTimer" becomes "Question Timer" but "HTML" stays one word, read as
                // "Html".
                if (char.IsUpper(c) && previousLowerOrDigit)
                {
                    sb.Append(' ');
                    newWord = true;
                }

                // Only the first letter of each word is capitalised and the rest are lowered, so
                // "GAME_OVER" becomes "Game Over".
                sb.Append(newWord ? char.ToUpperInvariant(c) : char.ToLowerInvariant(c));
                previousLowerOrDigit = char.IsLower(c) || char.IsDigit(c);
                newWord = false;
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Removes Unity rich text markup and collapses whitespace. Question and answer text is
        /// frequently dressed in colour tags and those should never reach the synthesizer.
        /// </summary>
        public static string Clean(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";

            var sb = new StringBuilder(text.Length);

            for (int i = 0; i < text.Length; i++)
            {
                char c = text[i];

                if (c == '<')
                {
                    // A tag is removed only if its closing bracket comes before the next line
                    // break. A lone "<", as in "a < b", stays in the text instead of swallowing
                    // the rest of it.
                    int close = text.IndexOf('>', i + 1);
                    int newLine = text.IndexOf('\n', i + 1);
                    if (close > i && (newLine < 0 || close < newLine))
                    {
                        i = close;
                        continue;
                    }
                }

                // Carriage returns are dropped outright, so a CRLF pair yields a single space from
                // its newline.
                if (c == '\r')
                    continue;

                if (c == '\n' || c == '\t')
                {
                    // Newlines and tabs become one space and are never doubled, which keeps the
                    // synthesizer from pausing twice.
                    if (sb.Length > 0 && sb[sb.Length - 1] != ' ') sb.Append(' ');
                    continue;
                }

                if (c == ' ' && sb.Length > 0 && sb[sb.Length - 1] == ' ')
                    continue;

                sb.Append(c);
            }

            return sb.ToString().Trim();
        }

        /// <summary>
        /// Converts a slider value to a 0 to 100 percentage using the slider's own range. Some
        /// settings report 0 to 1 and others report a larger span, so this copes with both.
        /// </summary>
        public static int SliderPercent(float value, float min, float max)
        {
            // A range that is empty or reversed cannot be scaled. A value up to 1 is taken as a
            // fraction, so 0.5 gives 50, and anything above 1 is taken as already a percentage, so
            // 75 gives 75.
            if (max <= min)
            {
                // Likely already a percentage or a normalised value.
                return value <= 1f ? (int)Math.Round(value * 100f) : (int)Math.Round(value);
            }

            // The result is clamped to 0 to 100, so a value of 15 on a 0 to 10 slider reads 100
            // rather than 150.
            float ratio = (value - min) / (max - min);
            if (ratio < 0f) ratio = 0f;
            if (ratio > 1f) ratio = 1f;
            return (int)Math.Round(ratio * 100f);
        }

        /// <summary>Labels for a set of items, in order. A small convenience used when building screens.</summary>
        public static List<string> LabelsOf(IList<AccessItem> items)
        {
            var result = new List<string>();
            if (items == null) return result;
            for (int i = 0; i < items.Count; i++)
                result.Add(items[i] != null ? items[i].Label : "");
            return result;
        }
    }
}
