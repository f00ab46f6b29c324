using System;
using System.Collections.Generic;

namespace VI_Millionaire
{
    /// <summary>
    /// Routes menu events to whichever access screen is on top of the stack.
    ///
    /// Screens report openings as they are noticed visible rather than being detected afterwards,
    /// which is why there is no interface walking here.
    /// </summary>
    public static class ScreenStack
    {
        private static readonly List<AccessScreen> stack = new List<AccessScreen>();
        private static readonly List<AccessScreen> registry = new List<AccessScreen>();

        /// <summary>Every screen the mod knows about, in registration order. Used to reset state between scenes.</summary>
        public static IList<AccessScreen> All { get { return registry.AsReadOnly(); } }

        /// <summary>The screen currently receiving keys and navigation, or null.</summary>
        public static AccessScreen Top
        {
            get { return stack.Count > 0 ? stack[stack.Count - 1] : null; }
        }

        public static bool AnyActive { get { return stack.Count > 0; } }
        public static int Depth { get { return stack.Count; } }

        public static void Register(AccessScreen screen)
        {
            if (screen == null) return;
            // A screen is registered only once, so ResetAll never resets one twice.
            if (registry.Contains(screen)) return;
            registry.Add(screen);
        }

        public static bool IsOpen(AccessScreen screen)
        {
            if (screen == null) return false;
            return stack.Contains(screen);
        }

        /// <summary>
        /// Opens a screen on top of the stack. If it is already on top the call is treated as a
        /// refresh rather than a second open, because menus redisplay themselves constantly and
        /// pushing the same screen repeatedly would trap the player.
        /// </summary>
        public static void Push(AccessScreen screen, int startIndex = -1)
        {
            if (screen == null) return;

            if (ReferenceEquals(Top, screen))
            {
                // Refresh quietly, then re-announce the context so the player relearns where they are.
                screen.Refresh(false);
                screen.AnnounceContext();
                return;
            }

            // A screen already lower in the stack is closed along with everything above it, then
            // opened afresh on top.
            if (stack.Contains(screen))
                CloseDownTo(screen);

            // The screen is added before Open, so anything Open does sees it as Top.
            stack.Add(screen);
            try { screen.Open(startIndex); }
            catch (Exception ex)
            {
                Log.Exception("ScreenStack.Push(" + screen.Name + ")", ex);
                // A screen that failed to open is taken off and closed again, so the stack never
                // holds a half-opened screen.
                stack.Remove(screen);
                SafeClose(screen);
            }
        }

        /// <summary>Replaces the whole stack with this screen; used when a menu replaces another outright.</summary>
        public static void Replace(AccessScreen screen, int startIndex = -1)
        {
            // Closed quietly, so the player does not hear "menu closed" just before the new screen
            // speaks.
            PopAll(announce: false);
            Push(screen, startIndex);
        }

        /// <summary>Closes the top screen and, when asked, tells the player where they are now.</summary>
        public static void Pop(bool announce = true)
        {
            var screen = Top;
            if (screen == null) return;

            // Removed before Close runs, so a Close that looks at Top already sees the screen
            // below.
            stack.RemoveAt(stack.Count - 1);
            SafeClose(screen);

            if (!announce) return;

            var next = Top;
            if (next != null)
            {
                next.Refresh(false);
                next.AnnounceContext();
            }
            else
            {
                Speech.Say(Loc.Get(Str.MenuClosed), SpeechPriority.Normal);
            }
        }

        public static void Close(AccessScreen screen, bool announce = true)
        {
            if (screen == null) return;
            // A screen that is not open is ignored, rather than emptying the whole stack.
            if (!stack.Contains(screen)) return;
            while (stack.Count > 0)
            {
                var popped = Top;
                stack.RemoveAt(stack.Count - 1);
                SafeClose(popped);
                // Every screen above the target is closed too, and the target is closed last.
                if (ReferenceEquals(popped, screen)) break;
            }

            if (!announce) return;

            var next = Top;
            if (next != null)
            {
                next.Refresh(false);
                next.AnnounceContext();
            }
        }

        public static void PopAll(bool announce = true)
        {
            while (stack.Count > 0)
            {
                var screen = Top;
                stack.RemoveAt(stack.Count - 1);
                SafeClose(screen);
            }

            if (announce)
                Speech.Say(Loc.Get(Str.MenuClosed), SpeechPriority.Normal);
        }

        /// <summary>Resets every known screen. Called when a new scene initialises, where all objects are new anyway.</summary>
        public static void ResetAll()
        {
            // The stack is cleared without calling Close, because the scene's objects are already
            // gone.
            stack.Clear();
            for (int i = 0; i < registry.Count; i++)
            {
                try { registry[i].Reset(); }
                catch (Exception ex) { Log.Exception("ScreenStack.ResetAll(" + registry[i].Name + ")", ex); }
            }
            // Speech queued for the old scene is dropped, so it is not spoken over the new one.
            Speech.DiscardPending();
        }

        /// <summary>Closes every open screen that is no longer valid. Cheap enough to call every tick.</summary>
        public static void PruneInvalid()
        {
            // The loop runs from the top down, so removing one entry does not shift the ones still
            // to check.
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                var screen = stack[i];
                bool valid;
                try { valid = screen.StillValid; }
                catch (Exception ex)
                {
                    Log.Exception("ScreenStack.PruneInvalid(" + screen.Name + ")", ex);
                    // A screen whose validity check throws is treated as invalid and closed.
                    valid = false;
                }

                if (valid) continue;

                Log.Debug("Closing " + screen.Name + "; its game object is gone.");
                stack.RemoveAt(i);
                SafeClose(screen);
            }
        }

        /// <summary>
        /// Gives every open screen its per tick work: position polling, confirmation timers and the
        /// like.
        /// </summary>
        public static void TickOpen()
        {
            for (int i = stack.Count - 1; i >= 0; i--)
            {
                // A screen's Tick can shrink the stack, so the index is checked on every step.
                if (i >= stack.Count) continue;

                var screen = stack[i];
                if (screen == null) continue;

                try { screen.Tick(); }
                catch (Exception ex) { Log.Exception("ScreenStack.Tick(" + screen.Name + ")", ex); }
            }
        }

        private static void CloseDownTo(AccessScreen screen)
        {
            while (stack.Count > 0 && !ReferenceEquals(Top, screen))
            {
                var popped = Top;
                stack.RemoveAt(stack.Count - 1);
                SafeClose(popped);
            }

            // The target is closed too, so Push reopens it cleanly with Open.
            if (ReferenceEquals(Top, screen))
            {
                stack.RemoveAt(stack.Count - 1);
                SafeClose(screen);
            }
        }

        private static void SafeClose(AccessScreen screen)
        {
            if (screen == null) return;
            // Close errors are logged and swallowed, so one faulty screen cannot stop the rest
            // from closing.
            try { screen.Close(); }
            catch (Exception ex) { Log.Exception("ScreenStack.Close(" + screen.Name + ")", ex); }
        }
    }
}
