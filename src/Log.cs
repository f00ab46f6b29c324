using System;
using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// Diagnostic logging. The mod writes nothing to the game's own UI.
    /// </summary>
    public static class Log
    {
        private const string Prefix = "";

        /// <summary>
        /// The table maps each message key to the number of times it has been seen, and it is
        /// cleared only by FlushSuppressed.
        /// </summary>
        private static readonly Dictionary<string, int> suppressed = new Dictionary<string, int>();

        /// <summary>
        /// Verbose is off by default, so the log stays useful for bug reports and does not swallow every utterance the mod speaks. Warnings
        /// and errors always pass.
        /// </summary>
        public static bool Verbose { get; set; }

        public static void Info(string message)
        {
            try
            {
                // Every write to the logger is wrapped so that a logging failure can never throw
                // into the game or into a hook.
                MelonLoader.MelonLogger.Msg(message ?? "");
            }
            catch
            {
            }
        }

        /// <summary>Every text the mod hands to the speech layer, for the bug report log.</summary>
        public static void Speech(string message)
        {
            if (!Verbose)
            {
                return;
            }

            try
            {
                // Speech lines bypass ShouldLog, so an utterance that repeats is logged every time
                // it is spoken.
                MelonLoader.MelonLogger.Msg("SPEAK: " + message);
            }
            catch
            {
            }
        }

        /// <summary>Each distinct debug message is logged once rather than repeated, so the log stays readable when Verbose is on.</summary>
        public static void Debug(string message)
        {
            if (!Verbose)
            {
                return;
            }

            // The dbg prefix keeps debug keys apart from warning and error text that happens to be
            // identical.
            if (!ShouldLog("dbg:" + message))
            {
                return;
            }

            try
            {
                // Info has no Verbose check and no deduplication, so every call is written out.
                MelonLoader.MelonLogger.Msg(message ?? "");
            }
            catch
            {
            }
        }

        public static void Warn(string message)
        {
            if (!ShouldLog(message))
            {
                return;
            }

            try
            {
                MelonLoader.MelonLogger.Warning(message ?? "");
            }
            catch
            {
            }
        }

        public static void Error(string message)
        {
            if (!ShouldLog(message))
            {
                return;
            }

            try
            {
                MelonLoader.MelonLogger.Error(message ?? "");
            }
            catch
            {
            }
        }

        public static void Exception(string where, Exception ex)
        {
            if (ex == null)
            {
                return;
            }

            // Exceptions are deduplicated by their location only. After the first one logged from
            // a location, later ones from there are counted and their messages dropped.
            if (!ShouldLog("ex:" + where))
            {
                return;
            }

            try
            {
                MelonLoader.MelonLogger.Error(where + ": " + ex.GetType().Name + ": " + ex.Message);
            }
            catch
            {
            }
        }

        /// <summary>
        /// Writes one summary line per message that was previously suppressed,
        /// so a noisy path tells us how often it happened instead of silently
        /// disappearing.
        /// </summary>
        public static void FlushSuppressed()
        {
            // Only counts above 1 are reported. Example: a count of 5 prints repeated 4 more
            // times.
            foreach (KeyValuePair<string, int> pair in suppressed)
            {
                if (pair.Value > 1)
                {
                    try
                    {
                        MelonLoader.MelonLogger.Msg(Prefix + "(repeated " + (pair.Value - 1) + " more times) " + pair.Key);
                    }
                    catch
                    { }
                }
            }

            // Clearing the table also resets the deduplication, so each message can be logged
            // again once after a flush.
            suppressed.Clear();
        }

        /// <summary>
        /// Logs each distinct message once, then suppresses exact repeats and
        /// counts them, so a per-frame failure cannot flood the log.
        /// </summary>
        private static bool ShouldLog(string message)
        {
            if (message == null)
            {
                return false;
            }

            int count;
            // The lookup uses the exact text, so messages that differ only in embedded values each
            // count as distinct.
            if (suppressed.TryGetValue(message, out count))
            {
                suppressed[message] = count + 1;
                return false;
            }

            suppressed[message] = 1;
            return true;
        }
    }
}
