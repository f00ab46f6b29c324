namespace VI_Millionaire
{
    using System.Collections.Generic;
    using System.Text;

    /// <summary>
    /// Speech output for the whole mod.
    /// 
    /// Everything queued before a flush is spoken as ONE utterance, so no queued line is cut
    /// off by the next. The same composed line is not spoken again within the window below,
    /// and every composed line is kept in a history the player can step through.
    /// </summary>
    public static class Speech
    {
        /// <summary>
        /// The history never holds more than 64 lines. Adding a 65th line drops the oldest.
        /// </summary>
        private const int HistoryCapacity = 64;
        /// <summary>
        /// An identical composed line is not spoken again if it comes within this many seconds of
        /// the last one. For example, a line spoken at 10.00 s is skipped at 10.30 s but spoken
        /// again at 10.40 s.
        /// </summary>
        private const float DuplicateWindowSeconds = 0.35f;

        /// <summary>
        /// Master switch for queued speech. Force bypasses it.
        /// </summary>
        public static bool Enabled { get; private set; } = true;

        private struct Pending
        {
            public string Text;
            public SpeechPriority Priority;
        }

        private static readonly List<Pending> pending = new List<Pending>();
        private static readonly List<string> history = new List<string>();
        /// <summary>
        /// -1 means no position. HistoryBack and HistoryForward then start from the newest line.
        /// </summary>
        private static int historyCursor = -1;
        private static string lastSpoken = "";
        /// <summary>
        /// Negative infinity puts the first line outside the duplicate window, whatever the clock
        /// reads.
        /// </summary>
        private static float lastSpokenAt = float.NegativeInfinity;

        public static string Last
        {
            get
            {
                return history.Count > 0 ? history[history.Count - 1] : "";
            }
        }

        public static IList<string> History
        {
            get
            {
                return history.AsReadOnly();
            }
        }

        /// <summary>
        /// Queue speech for the next flush. Anything above Low priority interrupts the
        /// current speech when it is output.
        /// </summary>
        public static void Say(string text, SpeechPriority priority = SpeechPriority.Normal)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            // This lock guards only the queue. History, cursor and de-duplication state are not
            // locked.
            lock (pending)
            {
                pending.Add(new Pending { Text = text.Trim(), Priority = priority });
            }
        }

        /// <summary>
        /// Queue and output at once.
        /// </summary>
        public static void SayNow(string text, SpeechPriority priority = SpeechPriority.High)
        {
            Say(text, priority);
            Flush();
        }

        /// <summary>
        /// Speak immediately and bypass every gate, including the master toggle.
        /// </summary>
        public static void Force(string text)
        {
            if (string.IsNullOrEmpty(text))
            {
                return;
            }

            TolkHelper.Output(text, true);
            lastSpoken = text;
            lastSpokenAt = Now();
        }

        /// <summary>
        /// Send everything queued so far as one utterance.
        /// </summary>
        public static void Flush()
        {
            // The queue is copied and cleared under the lock, so lines queued while this flush
            // speaks wait for the next flush.
            Pending[] queued;
            lock (pending)
            {
                if (pending.Count == 0)
                {
                    return;
                }

                queued = pending.ToArray();
                pending.Clear();
            }

            // Urgency is the highest priority in the batch, by the enum's numeric order. Even an
            // entry whose text trimmed to empty counts here, because its priority is read before
            // the empty check.
            SpeechPriority urgency = SpeechPriority.Low;
            StringBuilder compose = new StringBuilder();
            for (int i = 0; i < queued.Length; i++)
            {
                Pending p = queued[i];
                if (p.Priority > urgency)
                {
                    urgency = p.Priority;
                }

                if (string.IsNullOrEmpty(p.Text))
                {
                    continue;
                }

                // A period is added between lines that do not already end in punctuation. For
                // example, "Question 3" and "Which city?" become "Question 3. Which city?".
                if (compose.Length > 0)
                {
                    char last = compose[compose.Length - 1];
                    if (last != '.' && last != '!' && last != '?' && last != ',' && last != ':')
                    {
                        compose.Append('.');
                    }

                    compose.Append(' ');
                }

                compose.Append(p.Text);
            }

            string composed = compose.ToString().Trim();
            if (composed.Length == 0)
            {
                return;
            }

            // Recording comes before the Enabled and duplicate checks, so the history and the log
            // also get lines that are silenced or dropped as repeats.
            Record(composed);
            
            // The log always gets the line, even when speech is silenced.
            Log.Speech(composed);

            if (!Enabled)
            {
                return;
            }

            float now = Now();
            // Force also sets lastSpoken, so a queued line matching a line just forced is dropped
            // too.
            if (composed == lastSpoken && now - lastSpokenAt < DuplicateWindowSeconds)
            {
                return;
            }

            lastSpoken = composed;
            lastSpokenAt = now;
            TolkHelper.Output(composed, urgency != SpeechPriority.Low);
        }

        /// <summary>
        /// Drop everything still queued without speaking it.
        /// </summary>
        public static void DiscardPending()
        {
            lock (pending)
            {
                pending.Clear();
            }
        }

        public static void ToggleEnabled()
        {
            Enabled = !Enabled;
            // Queued lines from before the toggle are dropped so they are not spoken after speech
            // returns.
            DiscardPending();
            if (!Enabled)
            {
                TolkHelper.Silence();
            }

            // Forced, so that turning speech off announces itself rather than dying silently.
            Force(Enabled ? Loc.Get(Str.SpeechOn) : Loc.Get(Str.SpeechOff));
        }

        public static void RepeatLast()
        {
            // This moves the cursor to the newest line, so the next HistoryBack starts from there.
            historyCursor = history.Count - 1;
            if (historyCursor < 0)
            {
                Force(Loc.Get(Str.NothingToRepeat));
                return;
            }

            Force(history[historyCursor]);
        }

        /// <summary>
        /// Step one line back in the mod's own speech history.
        /// </summary>
        public static void HistoryBack()
        {
            if (history.Count == 0)
            {
                Force(Loc.Get(Str.HistoryEmpty));
                return;
            }

            if (historyCursor < 0)
            {
                historyCursor = history.Count - 1;
            }

            // At the oldest line the cursor stays put and the line is announced with an "oldest"
            // prefix.
            if (historyCursor == 0)
            {
                Force(Loc.Get(Str.HistoryOldest) + ". " + history[0]);
                return;
            }

            historyCursor--;
            Force(history[historyCursor]);
        }

        public static void HistoryForward()
        {
            if (history.Count == 0)
            {
                Force(Loc.Get(Str.HistoryEmpty));
                return;
            }

            // At or beyond the newest line the cursor stays on the newest and announces it with a
            // prefix.
            if (historyCursor < 0 || historyCursor >= history.Count - 1)
            {
                historyCursor = history.Count - 1;
                Force(Loc.Get(Str.HistoryNewest) + ". " + history[historyCursor]);
                return;
            }

            historyCursor++;
            Force(history[historyCursor]);
        }

        public static void HistoryJumpOldest()
        {
            if (history.Count == 0)
            {
                Force(Loc.Get(Str.HistoryEmpty));
                return;
            }

            historyCursor = 0;
            Force(Loc.Get(Str.HistoryOldest) + ". " + history[0]);
        }

        public static void HistoryJumpNewest()
        {
            if (history.Count == 0)
            {
                Force(Loc.Get(Str.HistoryEmpty));
                return;
            }

            historyCursor = history.Count - 1;
            Force(Loc.Get(Str.HistoryNewest) + ". " + history[historyCursor]);
        }

        public static string DumpHistory()
        {
            StringBuilder all = new StringBuilder();
            for (int i = 0; i < history.Count; i++)
            {
                // Numbering is 1-based, oldest first.
                all.Append(i + 1).Append(". ").AppendLine(history[i]);
            }

            return all.ToString();
        }

        /// <summary>
        /// Forget the queue, the history and the de-duplication state.
        /// </summary>
        public static void Reset()
        {
            lock (pending)
            {
                pending.Clear();
            }

            history.Clear();
            historyCursor = -1;
            lastSpoken = "";
            lastSpokenAt = float.NegativeInfinity;
        }

        /// <summary>
        /// A line equal to the newest entry is not stored twice, but the cursor still moves to the
        /// newest.
        /// </summary>
        private static void Record(string composed)
        {
            if (history.Count > 0 && history[history.Count - 1] == composed)
            {
                historyCursor = history.Count - 1;
                return;
            }

            history.Add(composed);
            if (history.Count > HistoryCapacity)
            {
                history.RemoveAt(0);
            }

            historyCursor = history.Count - 1;
        }

        /// <summary>
        /// If Unity's clock throws, every call returns 0. Repeats of the same line then stay
        /// suppressed until a different line is spoken.
        /// </summary>
        private static float Now()
        {
            try
            {
                return UnityEngine.Time.realtimeSinceStartup;
            }
            catch
            {
                return 0f;
            }
        }
    }
}
