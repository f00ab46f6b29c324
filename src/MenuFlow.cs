using System;
using System.Reflection;
using UnityEngine;

namespace VI_Millionaire
{
    /// <summary>
    /// Reads the game's loading screen and the menu's current step through
    /// reflection. This file is the only place that knows those member names,
    /// which is what lets the next game build be fixed in one place.
    /// </summary>
    internal static class MenuFlow
    {
        /// <summary>
        /// The cache holds for one frame, so repeated calls within that frame do not each search
        /// for the active object.
        /// </summary>
        private static object cachedOwner;
        private static int cachedOwnerFrame = -1;

        public static void Reset()
        {
            cachedOwner = null;
            // Reset sets the frame to -1, which forces a new lookup on the next call.
            cachedOwnerFrame = -1;
        }

        /// <summary>
        /// True while the game's loading screen is up. False when the instance
        /// cannot be read.
        /// </summary>
        public static bool IsLoading
        {
            get
            {
                try
                {
                    // A missing or unreadable instance counts as not loading.
                    return IsShowing(GameReflect.GetStatic<object>("LoadScreen", "sInstance", null));
                }
                catch (Exception ex)
                {
                    Log.Exception("MenuFlow.IsLoading", ex);
                    return false;
                }
            }
        }

        /// <summary>
        /// True while a specific step is the one on screen, and also when the
        /// current step cannot be read.
        /// </summary>
        public static bool IsShowingSubStep(object step)
        {
            if (step == null)
            {
                return false;
            }

            try
            {
                object owner = Owner();
                if (owner == null)
                {
                    // When the owner or its step cannot be read, the answer is true, so a read
                    // failure does not hide a step that may be on screen.
                    return true;
                }

                if (GameReflect.Field(owner.GetType(), "mCurrent") == null)
                {
                    return true;
                }

                return ReferenceEquals(GameReflect.GetMember(owner, "mCurrent"), step);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuFlow.IsShowingSubStep", ex);
                return true;
            }
        }

        /// <summary>
        /// The active menu gameplay object, looked up at most once a frame.
        /// </summary>
        private static object Owner()
        {
            int frame;
            try
            {
                frame = UnityEngine.Time.frameCount;
            }
            catch
            {
                // If frameCount cannot be read, the frame number stays -1 on every call. Owner
                // then does one lookup and returns that result from then on until Reset.
                frame = -1;
            }

            if (frame == cachedOwnerFrame)
            {
                return cachedOwner;
            }

            cachedOwnerFrame = frame;
            object found = GameReflect.FindActive("MenuGameplay");
            // An object that is no longer alive is stored as null, and that null is also cached
            // for the rest of the frame.
            cachedOwner = GameReflect.Alive(found) ? found : null;
            return cachedOwner;
        }

        public static bool IsShowing(object loadScreen)
        {
            if (!GameReflect.Alive(loadScreen))
            {
                return false;
            }

            // Any one of the three parts being visible counts as the loading screen showing.
            if (GameReflect.IsVisible(GameReflect.GetMember(loadScreen, "panelTips")))
            {
                return true;
            }

            if (GameReflect.IsVisible(GameReflect.GetMember(loadScreen, "panelContinue")))
            {
                return true;
            }

            return GameReflect.IsVisible(GameReflect.GetMember(loadScreen, "mLoadAnim"));
        }
    }
}
