using System;
using UnityEngine;

namespace VI_Millionaire
{
    /// <summary>
    /// Decides when the mod takes arrow navigation away from the game. This
    /// happens only when linear grids are on, the router is enabled, and the
    /// screen is active, on top, owns the cursor and has at least two items.
    /// The game's own up and down stepping is then suppressed while an arrow
    /// is held and for a short time after the last vertical move.
    /// </summary>
    internal static class GridNavigation
    {
        // How long after the last vertical move the game's own stepping stays
        // suppressed. This covers the release of a held arrow.
        private const float VerticalTailSeconds = 0.25F;

        // Any arrow key held, or a vertical move made just before.
        public static bool ShouldSuppressWhileArrowHeld(AccessScreen screen)
        {
            // Every check below depends on the screen passing the shared gate first, so a failed
            // gate leaves all arrow keys with the game.
            if (!ShouldSuppress(screen))
            {
                return false;
            }

            // Input reads sit inside the try so that an input failure is logged once and the game
            // keeps its keys, instead of an exception escaping into a hook.
            try
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.UpArrow))
                {
                    return true;
                }

                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.DownArrow))
                {
                    return true;
                }

                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.LeftArrow))
                {
                    return true;
                }

                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.RightArrow))
                {
                    return true;
                }

                // The starting value of negative infinity makes this false until the first
                // vertical move. Example: a move at 10.0 seconds keeps suppressing until 10.25
                // seconds.
                return Time.realtimeSinceStartup - lastVerticalMove < VerticalTailSeconds;
            }
            catch (Exception ex)
            {
                Log.Exception("GridNavigation.ShouldSuppressWhileArrowHeld", ex);
                // On failure the answer is false, so the game's navigation keeps working rather
                // than going dead.
                return false;
            }
        }

        // Only the game's vertical stepping. Checked against the key directly.
        //
        // The window after the last press covers the release edge.
        public static bool ShouldSuppressVertical(AccessScreen screen)
        {
            // Left and right are not checked here, so horizontal keys still reach the game while
            // vertical stepping is held back.
            if (!ShouldSuppress(screen))
            {
                return false;
            }

            try
            {
                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.UpArrow))
                {
                    return true;
                }

                if (UnityEngine.Input.GetKey(UnityEngine.KeyCode.DownArrow))
                {
                    return true;
                }

                // This is the same 0.25 second tail as the all-arrows check, and it is measured
                // from the last NoteVerticalMove rather than from the key press.
                return Time.realtimeSinceStartup - lastVerticalMove < VerticalTailSeconds;
            }
            catch (Exception ex)
            {
                Log.Exception("GridNavigation.ShouldSuppressVertical", ex);
                return false;
            }
        }

        /// <summary>
        /// Records the time of a vertical move, which starts the window after
        /// it during which the game's stepping stays suppressed.
        /// </summary>
        public static void NoteVerticalMove()
        {
            // Time.realtimeSinceStartup is not scaled by time, so the window still runs out while
            // the game is paused with a time scale of zero.
            try
            {
                lastVerticalMove = Time.realtimeSinceStartup;
            }
            catch
            { }
        }

        /// <summary>
        /// This is the shared gate for both suppress checks. The order of the tests is cheap
        /// settings first, then screen state, and any exception counts as do not suppress.
        /// </summary>
        public static bool ShouldSuppress(AccessScreen screen)
        {
            try
            {
                if (!AccessSettings.LinearGrids)
                {
                    return false;
                }

                if (!AccessRouter.Enabled)
                {
                    return false;
                }

                if (screen == null || !screen.IsActive)
                {
                    return false;
                }

                // A linear grid reuses the keys the game's own menus use, so it
                // must not reach those menus underneath. Only the topmost screen
                // gets it.
                if (!ReferenceEquals(ScreenStack.Top, screen))
                {
                    return false;
                }

                // Left entirely to the game while someone else holds the cursor.
                if (!screen.OwnsCursor)
                {
                    return false;
                }

                // With fewer than two items there is nowhere to move, so a single item or an empty
                // list stays with the game.
                return screen.Count >= 2;
            }
            catch (Exception ex)
            {
                Log.Exception("GridNavigation.ShouldSuppress", ex);
                return false;
            }
        }

        /// <summary>
        /// Starting at negative infinity means no tail window is open before the first vertical
        /// move.
        /// </summary>
        private static float lastVerticalMove = float.NegativeInfinity;
    }
}
