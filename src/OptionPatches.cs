/*
 * Keeps the mod's options screens in step with the game's options menu. Postfixes on each page's
 * move and value-change methods go through Moved and Changed. These open the page screen on the
 * first event if it isn't open, and otherwise pass the event on. Prefixes on the same move methods
 * ask GridNavigation, through Suppress, whether to skip the game's move; a mismatched instance or
 * a failed check lets the game's move run. Each handler checks the instance type first and logs
 * exceptions under its own name.
 */
using System;

namespace VI_Millionaire
{
    // Announces the options menu: category changes, moves between entries and changed values on the
    // audio, video and language pages. While the mod's own navigation drives a page, the game's own
    // move is held back.
    internal static class OptionPatches
    {
        /// <summary>
        /// The audio page reports value changes from AddRemove, while the video and language pages
        /// report them from UpdateValue.
        /// </summary>
        public static void RegisterHooks(HookInstaller install)
        {
            install.Postfix("MenuOption", "CurrentInit", typeof(OptionPatches), "OnCategoryChanged", 0);

            install.Postfix("OptionAudio", "MoveInMenuSimple", typeof(OptionPatches), "OnAudioMoved");
            install.Postfix("OptionAudio", "AddRemove", typeof(OptionPatches), "OnAudioChanged");

            install.Postfix("OptionVideo", "MoveInMenuSimple", typeof(OptionPatches), "OnVideoMoved");
            install.Postfix("OptionVideo", "UpdateValue", typeof(OptionPatches), "OnVideoChanged");

            install.Postfix("OptionLanguage", "MoveInMenuSimple", typeof(OptionPatches), "OnLanguageMoved");
            install.Postfix("OptionLanguage", "UpdateValue", typeof(OptionPatches), "OnLanguageChanged");

            // These prefixes bind the same MoveInMenuSimple methods as the move postfixes above,
            // so each page's move method has both a prefix and a postfix here.
            install.Prefix("OptionAudio", "MoveInMenuSimple", typeof(OptionPatches), "LinearAudioMove");
            install.Prefix("OptionVideo", "MoveInMenuSimple", typeof(OptionPatches), "LinearVideoMove");
            install.Prefix("OptionLanguage", "MoveInMenuSimple", typeof(OptionPatches), "LinearLanguageMove");
        }

        private static void OnCategoryChanged(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuOption"))
            {
                return;
            }

            // Events from instances that GameReflect.IsLive rejects are dropped before any screen
            // work.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }

            try
            {
                OptionsCategoryScreen.Instance.OnCategoryChanged(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OptionPatches.OnCategoryChanged", ex);
            }
        }

        // --- Audio ----------------------------------------------------

        private static void OnAudioMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionAudio"))
            {
                return;
            }

            Moved(OptionsPageScreen.Audio, __instance, "OnAudioMoved");
        }

        private static void OnAudioChanged(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionAudio"))
            {
                return;
            }

            Changed(OptionsPageScreen.Audio, __instance, "OnAudioChanged");
        }

        // --- Video ----------------------------------------------------

        private static void OnVideoMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionVideo"))
            {
                return;
            }

            Moved(OptionsPageScreen.Video, __instance, "OnVideoMoved");
        }

        private static void OnVideoChanged(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionVideo"))
            {
                return;
            }

            Changed(OptionsPageScreen.Video, __instance, "OnVideoChanged");
        }

        // --- Language -------------------------------------------------

        private static void OnLanguageMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionLanguage"))
            {
                return;
            }

            Moved(OptionsPageScreen.Language, __instance, "OnLanguageMoved");
        }

        private static void OnLanguageChanged(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "OptionLanguage"))
            {
                return;
            }

            Changed(OptionsPageScreen.Language, __instance, "OnLanguageChanged");
        }

        // Prefixes: returning false skips the game's own move while the mod's navigation suppresses it.
        private static bool LinearAudioMove(object __instance)
        {
            return !Suppress(OptionsPageScreen.Audio, __instance, "OptionAudio", "LinearAudioMove");
        }

        private static bool LinearVideoMove(object __instance)
        {
            return !Suppress(OptionsPageScreen.Video, __instance, "OptionVideo", "LinearVideoMove");
        }

        private static bool LinearLanguageMove(object __instance)
        {
            return !Suppress(OptionsPageScreen.Language, __instance, "OptionLanguage", "LinearLanguageMove");
        }

        private static bool Suppress(OptionsPageScreen screen, object instance, string gameType, string where)
        {
            try
            {
                if (!GameReflect.IsInstanceOf(instance, gameType))
                {
                    // A mismatched instance is never suppressed, so the game's move goes ahead.
                    return false;
                }

                return GridNavigation.ShouldSuppressVertical(screen);
            }
            catch (Exception ex)
            {
                Log.Exception("OptionPatches." + where, ex);
                // On failure the game's move is also allowed to run, rather than blocking input.
                return false;
            }
        }

        private static void Moved(OptionsPageScreen screen, object instance, string where)
        {
            try
            {
                // A move on a page whose screen isn't open opens that screen instead; on that call
                // the move is not reported separately.
                if (!ScreenStack.IsOpen(screen))
                {
                    screen.OpenOrRefresh(instance);
                    return;
                }

                screen.OnGameMoved(instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OptionPatches." + where, ex);
            }
        }

        private static void Changed(OptionsPageScreen screen, object instance, string where)
        {
            try
            {
                // Same open-first rule as Moved: only an already open screen gets OnValueChanged.
                if (!ScreenStack.IsOpen(screen))
                {
                    screen.OpenOrRefresh(instance);
                    return;
                }

                screen.OnValueChanged(instance);
            }
            catch (Exception ex)
            {
                Log.Exception("OptionPatches." + where, ex);
            }
        }
    }
}
