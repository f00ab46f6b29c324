using System;
using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// Letters typed on a list narrow it to the rows whose label, or a word in it, starts with
    /// them. A letter that matches nothing stays in the search, so Backspace can take it away.
    /// </summary>
    public sealed class TypeaheadSearchHelper
    {
        private string search = "";
        private readonly List<int> matches = new List<int>();
        private int matchPosition = -1;

        public bool HasActiveSearch => search.Length > 0;

        public bool HasNoMatches => HasActiveSearch && matches.Count == 0;

        /// <summary>The search text as it stood when it last matched nothing.</summary>
        public string LastFailedSearch { get; private set; } = "";

        public void ClearSearch()
        {
            search = "";
            matches.Clear();
            matchPosition = -1;
        }

        public void ClearSearchAndAnnounce()
        {
            ClearSearch();
            Speech.Say(Loc.Get(Str.SearchCleared), SpeechPriority.Normal);
        }

        /// <summary>Adds a letter; true with the first matching row, false when nothing matches.</summary>
        public bool ProcessCharacterInput(char character, List<string> labels, out int newIndex)
        {
            search += char.ToLowerInvariant(character);
            return Match(labels, out newIndex);
        }

        /// <summary>Takes the last letter away; false when the search is empty or still matches nothing.</summary>
        public bool ProcessBackspace(List<string> labels, out int newIndex)
        {
            newIndex = -1;
            if (search.Length == 0) return false;

            search = search.Substring(0, search.Length - 1);
            if (search.Length == 0)
            {
                ClearSearch();
                return false;
            }

            return Match(labels, out newIndex);
        }

        /// <summary>The next matching row after the given one, wrapping to the first; -1 without matches.</summary>
        public int GetNextMatch(int currentIndex)
        {
            if (matches.Count == 0) return -1;

            matchPosition = 0;
            for (int i = 0; i < matches.Count; i++)
            {
                if (matches[i] > currentIndex) { matchPosition = i; break; }
            }
            return matches[matchPosition];
        }

        /// <summary>The matching row before the given one, wrapping to the last; -1 without matches.</summary>
        public int GetPreviousMatch(int currentIndex)
        {
            if (matches.Count == 0) return -1;

            matchPosition = matches.Count - 1;
            for (int i = matches.Count - 1; i >= 0; i--)
            {
                if (matches[i] < currentIndex) { matchPosition = i; break; }
            }
            return matches[matchPosition];
        }

        /// <summary>Where the cursor stands among the matches, for example "2 of 3 matches for ca".</summary>
        public string DescribeMatches()
        {
            if (matches.Count == 0) return Loc.Format(Str.NoMatchesFor, search);
            return Loc.Format(Str.MatchesFor, matchPosition + 1, matches.Count, search);
        }

        private bool Match(List<string> labels, out int newIndex)
        {
            matches.Clear();
            matchPosition = -1;
            newIndex = -1;

            if (labels != null)
            {
                for (int i = 0; i < labels.Count; i++)
                    if (Matches(labels[i])) matches.Add(i);
            }

            if (matches.Count == 0)
            {
                LastFailedSearch = search;
                return false;
            }

            matchPosition = 0;
            newIndex = matches[0];
            return true;
        }

        private bool Matches(string label)
        {
            if (string.IsNullOrEmpty(label)) return false;

            if (label.StartsWith(search, StringComparison.OrdinalIgnoreCase)) return true;
            foreach (string word in label.Split(new[] { ' ', '-', '_', '.', ',', ':', '(', ')' }, StringSplitOptions.RemoveEmptyEntries))
                if (word.StartsWith(search, StringComparison.OrdinalIgnoreCase)) return true;

            return false;
        }
    }
}
