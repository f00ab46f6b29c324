using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Text;
using UnityEngine;

namespace VI_Millionaire
{
    // Every keystroke the mod acts on, in one place.
    //
    // The router polls once per frame. Keys that a global binding, a context
    // handler or the top screen takes are recorded as consumed for that frame, so
    // patches can keep the game from acting on them through WasConsumed.
    public static class AccessRouter
    {
        // Held-arrow repetition, synthesised at the mod's own cadence rather than
        // the OS keyboard's.
        private const float RepeatDelay = 0.40f;
        /// <summary>
        /// With these values a held arrow moves once on press, again after 0.40 s, then every 0.13
        /// s, about seven or eight rows a second.
        /// </summary>
        private const float RepeatInterval = 0.13f;

        // Keys watched every tick. Deliberately a fixed list: the router runs every
        // rendered frame and must stay allocation-free and predictable.
        private static readonly KeyCode[] WatchedKeys =
        {
            KeyCode.UpArrow, KeyCode.DownArrow, KeyCode.LeftArrow, KeyCode.RightArrow,
            KeyCode.Return, KeyCode.KeypadEnter, KeyCode.Escape, KeyCode.Backspace,
            KeyCode.Space, KeyCode.Home, KeyCode.End, KeyCode.PageUp, KeyCode.PageDown, KeyCode.Tab,
            KeyCode.Comma, KeyCode.Period,
            KeyCode.F1, KeyCode.F2, KeyCode.F3, KeyCode.F4, KeyCode.F5, KeyCode.F6, KeyCode.F7,
            KeyCode.A, KeyCode.B, KeyCode.C, KeyCode.D, KeyCode.E, KeyCode.F, KeyCode.G, KeyCode.H,
            KeyCode.I, KeyCode.J, KeyCode.K, KeyCode.L, KeyCode.M, KeyCode.N, KeyCode.O, KeyCode.P,
            KeyCode.Q, KeyCode.R, KeyCode.S, KeyCode.T, KeyCode.U, KeyCode.V, KeyCode.W, KeyCode.X,
            KeyCode.Y, KeyCode.Z,
            KeyCode.Alpha0, KeyCode.Alpha1, KeyCode.Alpha2, KeyCode.Alpha3, KeyCode.Alpha4,
            KeyCode.Alpha5, KeyCode.Alpha6, KeyCode.Alpha7, KeyCode.Alpha8, KeyCode.Alpha9,
        };

        /// <summary>
        /// Starts off: until something sets Enabled, ticks only clear the consumed set and no key
        /// is read.
        /// </summary>
        private static bool enabled = false;

        // A set, not a single slot: several keys can be taken in the same tick.
        private static readonly HashSet<KeyCode> consumed = new HashSet<KeyCode>();

        /// <summary>
        /// -1 never equals a real frame count, so the first call in any frame always ticks.
        /// </summary>
        private static int lastTickFrame = -1;
        private static KeyCode repeatKey = KeyCode.None;
        private static float repeatNextAt;

        // EnsureTick is callable from any patch or screen, so it self-throttles to
        // once per frame. Time spent in it is accumulated for ConsumeTimingReport.
        private static long tickTicks;
        private static int tickFrames;
        public static bool Enabled { get { return enabled; } set { enabled = value; } }

        // Handlers asked in order before the top screen; the first to return true
        // takes the key.
        public static readonly List<Func<AccessKey, bool>> ContextHandlers = new List<Func<AccessKey, bool>>();

        // Runs this frame's tick first if it has not run yet.
        public static bool WasConsumed(KeyCode code)
        {
            EnsureTick();
            return consumed.Contains(code);
        }

        public static void EnsureTick()
        {
            int frame;
            // Reading the frame count can throw when Unity is not ready; the tick is skipped
            // rather than crashing a calling patch.
            try { frame = UnityEngine.Time.frameCount; }
            catch { return; }
            if (frame == lastTickFrame) return;
            lastTickFrame = frame;

            // Cleared before the enabled check, so keys consumed last frame are never reported
            // again after the router is disabled.
            consumed.Clear();
            if (!enabled) return;

            long t0 = Stopwatch.GetTimestamp();
            try
            {
                // Prune before ticking so closed or invalid screens neither tick nor receive this
                // frame's keys.
                ScreenStack.PruneInvalid();
                ScreenStack.TickOpen();
                ReadKeys();
            }
            catch (Exception e) { Log.Exception("AccessRouter.EnsureTick", e); }
            // Measured only while enabled, so the timing report covers frames that did real work.
            tickTicks += Stopwatch.GetTimestamp() - t0;
            tickFrames++;
        }

        // Frames and time spent ticking since the last report, then resets both.
        // Frames counted too, because without the denominator the mod's share of the
        // frame budget cannot be judged at all.
        public static string ConsumeTimingReport()
        {
            // Stopwatch ticks to milliseconds: 2,000,000 ticks at a frequency of 10,000,000 gives
            // 200.0 ms.
            double ms = tickTicks * 1000.0 / Stopwatch.Frequency;
            string report = tickFrames + " frames, " + ms.ToString("F1") + " ms in the mod";
            tickTicks = 0;
            tickFrames = 0;
            return report;
        }

        public static void ResetRepeat()
        {
            repeatKey = KeyCode.None;
            repeatNextAt = 0f;
        }

        public static void FlushSpeech()
        {
            try { Speech.Flush(); }
            catch (Exception e) { Log.Exception("AccessRouter.FlushSpeech", e); }
        }

        // =====================================================================
        // Key polling
        // =====================================================================

        private static void ReadKeys()
        {
            // Modifiers read once per tick, not per key.
            bool shift = Input.GetKey(KeyCode.LeftShift) || Input.GetKey(KeyCode.RightShift);
            bool control = Input.GetKey(KeyCode.LeftControl) || Input.GetKey(KeyCode.RightControl);
            bool alt = Input.GetKey(KeyCode.LeftAlt) || Input.GetKey(KeyCode.RightAlt);

            // Any fresh press, taken or not, suppresses held-arrow repeat for this tick, so a new
            // key never doubles with a repeat.
            bool pressed = false;

            for (int i = 0; i < WatchedKeys.Length; i++)
            {
                KeyCode code = WatchedKeys[i];
                if (!Input.GetKeyDown(code)) continue;

                pressed = true;
                // Only keys the mod takes are marked consumed; anything unhandled is left for the
                // game.
                if (Dispatch(new AccessKey(code, shift, control, alt, CharacterFor(code))))
                {
                    consumed.Add(code);
                    // Called for every taken key; a non-arrow clears any pending repeat, so
                    // pressing another key stops the held arrow.
                    BeginRepeat(code);
                }
            }

            if (!pressed)
            {
                ReadHeldArrow(shift, control, alt);
            }
        }

        private static void ReadHeldArrow(bool shift, bool control, bool alt)
        {
            if (repeatKey == KeyCode.None) return;

            // Any modifier or releasing the key ends the repeat; repeats are always sent as plain
            // keys, so a modified arrow never auto-repeats.
            if (shift || control || alt || !Input.GetKey(repeatKey))
            {
                repeatKey = KeyCode.None;
                return;
            }

            float now;
            try { now = Time.realtimeSinceStartup; }
            catch { return; }

            if (now < repeatNextAt) return;
            // The next time is set from now, not from the previous deadline, so a slow frame
            // delays repeats rather than firing a burst to catch up.
            repeatNextAt = now + RepeatInterval;

            if (Dispatch(new AccessKey(repeatKey, false, false, false, '\0')))
            {
                // Consume so the game never sees the repeat while a screen owns the key.
                consumed.Add(repeatKey);
            }
            else
            {
                // Once nothing takes the repeated key, repeating stops instead of retrying every
                // interval.
                repeatKey = KeyCode.None;
            }
        }

        private static void BeginRepeat(KeyCode code)
        {
            bool arrow = code == KeyCode.UpArrow || code == KeyCode.DownArrow ||
                         code == KeyCode.LeftArrow || code == KeyCode.RightArrow;
            if (!arrow)
            {
                repeatKey = KeyCode.None;
                return;
            }
            repeatKey = code;
            // The first repeat waits the longer delay; if the clock cannot be read, no repeat is
            // armed.
            try { repeatNextAt = Time.realtimeSinceStartup + RepeatDelay; }
            catch { repeatKey = KeyCode.None; }
        }

        // =====================================================================
        // Routing
        // =====================================================================

        // True when the mod took the key and the game must never see it this frame.
        private static bool Dispatch(AccessKey key)
        {
            // Order matters: global bindings beat context handlers, which beat the top screen, so
            // F1 to F7 and history keys work on every screen.
            if (HandleGlobalKey(key)) return true;

            for (int i = 0; i < ContextHandlers.Count; i++)
            {
                // Each handler is isolated; one that throws is logged and the next is still asked.
                try
                {
                    if (ContextHandlers[i](key)) return true;
                }
                catch (Exception e) { Log.Exception("AccessRouter.ContextHandler", e); }
            }

            AccessScreen top = ScreenStack.Top;
            // With no screen open, unclaimed keys reach the game.
            if (top == null) return false;

            try
            {
                if (top.HandleKey(key)) return true;
            }
            catch (Exception e) { Log.Exception("AccessRouter.HandleKey(" + top.Name + ")", e); }

            // Escape or Backspace the screen left unhandled closes it, unless the
            // screen opts out.
            if (key.IsBack && key.Plain && top.ClosesOnBack)
            {
                // Pop after the screen declined the key, so a screen that uses Escape or Backspace
                // itself, such as an active search, keeps them.
                ScreenStack.Pop(true);
                return true;
            }

            return false;
        }

        private static bool HandleGlobalKey(AccessKey key)
        {
            if (!key.Plain)
            {
                // The only modified chords taken globally are Shift+Comma and Shift+Period; all
                // other modified keys fall through to handlers and screens.
                if (!(key.Shift && (key.Code == KeyCode.Comma || key.Code == KeyCode.Period)))
                {
                    return false;
                }
            }

            switch (key.Code)
            {
                case KeyCode.F1:
                    AnnounceContext();
                    return true;

                case KeyCode.F2:
                    Speech.RepeatLast();
                    return true;

                case KeyCode.F3:
                    Speech.ToggleEnabled();
                    return true;

                case KeyCode.F6:
                    HelpText.Speak();
                    return true;

                case KeyCode.F7:
                    WriteDump();
                    return true;

                case KeyCode.Comma:
                    // Comma and Period walk spoken history; with Shift they jump to the oldest or
                    // newest entry.
                    if (key.Shift) Speech.HistoryJumpOldest(); else Speech.HistoryBack();
                    return true;

                case KeyCode.Period:
                    if (key.Shift) Speech.HistoryJumpNewest(); else Speech.HistoryForward();
                    return true;

                default:
                    return false;
            }
        }

        private static void AnnounceContext()
        {
            AccessScreen top = ScreenStack.Top;
            if (top == null)
            {
                Speech.Say(Loc.Get(Str.NoItems), SpeechPriority.High);
                return;
            }
            top.AnnounceContext();
        }

        private static void WriteDump()
        {
            try
            {
                string dir = Path.Combine(
                    Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData),
                    "VI_Millionaire");
                // Creating the folder when it exists is harmless, so the dump works on first use
                // and after.
                Directory.CreateDirectory(dir);
                string path = Path.Combine(dir, "screen_dump.txt");

                StringBuilder sb = new StringBuilder();
                sb.AppendLine("VI Millionaire screen dump — " + DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss"));
                sb.AppendLine("Screen reader: " + (TolkHelper.DetectedScreenReader ?? "none detected"));
                sb.AppendLine("Open screens: " + ScreenStack.Depth);
                sb.AppendLine();

                IList<AccessScreen> all = ScreenStack.All;
                for (int i = 0; i < all.Count; i++)
                {
                    // Screens still on the stack but inactive are left out of the dump.
                    if (!all[i].IsActive) continue;
                    sb.AppendLine(all[i].Dump());
                    sb.AppendLine();
                }

                sb.AppendLine("--- announcement history ---");
                sb.Append(Speech.DumpHistory());

                // Overwrites the previous dump; only the latest snapshot is kept.
                File.WriteAllText(path, sb.ToString());
                Speech.Say(Loc.Format(Str.ScreenDumpWritten, path), SpeechPriority.High);
                Log.Info("Screen dump written to " + path);
            }
            catch (Exception e)
            {
                Log.Exception("AccessRouter.WriteDump", e);
                Speech.Say(Loc.Get(Str.ScreenDumpFailed), SpeechPriority.High);
            }
        }

        // The printable character a letter or digit produces: digits map to the
        // digit itself, letters to their lowercase form.
        private static char CharacterFor(KeyCode code)
        {
            if (code >= KeyCode.A && code <= KeyCode.Z)
            {
                // Relies on A to Z being consecutive KeyCode values: KeyCode.C gives 'a' + 2 =
                // 'c'. Shift is ignored, so letters are always lowercase.
                return (char)('a' + (code - KeyCode.A));
            }
            if (code >= KeyCode.Alpha0 && code <= KeyCode.Alpha9)
            {
                // Likewise for the top-row digits: Alpha7 gives '7'. Keypad digits are not watched
                // and produce nothing.
                return (char)('0' + (code - KeyCode.Alpha0));
            }
            return '\0';
        }
    }
}
