/*
 * Hooks the game's main menu, simple choice and option menus, credits and language picker so that
 * each one opens or updates its matching parallel screen. Start hooks skip instances that fail
 * IsLive and then open or refresh the screen. Move and show hooks open the screen if ScreenStack
 * does not report it open, and otherwise forward the game's change to it. The language picker's
 * FinishStep is passed on separately as a confirmation, and every handler logs its own exceptions.
 */
using System;

namespace VI_Millionaire
{
    /// <summary>
    /// Every menu in the game ends up here. Each one fully owns its own screen -
    /// GridNavigation suppresses the game's own handlers - so the wrapped game
    /// object is used only as the state source. Everything is wrapped in its
    /// own try so a throw can't escape into the game.
    ///
    /// Whether a screen opens or just refreshes is decided by whether it is
    /// already the open one - see ScreenStack.IsOpen.
    /// </summary>
    internal static class MenuPatches
    {
        public static void RegisterHooks(HookInstaller install)
        {
            // MainMenu, SimpleChoice and SimpleOption each route both their move method and
            // HighlightSelected to one shared moved handler.
            install.Postfix("MainMenu", "StartStep", typeof(MenuPatches), "OnMainMenuStart");
            install.Postfix("MainMenu", "MoveInMenu", typeof(MenuPatches), "OnMainMenuMoved");
            install.Postfix("MainMenu", "HighlightSelected", typeof(MenuPatches), "OnMainMenuMoved");

            install.Postfix("SimpleChoice", "StartStep", typeof(MenuPatches), "OnSimpleChoiceStart");
            install.Postfix("SimpleChoice", "MoveInMenuSimple", typeof(MenuPatches), "OnSimpleChoiceMoved");
            install.Postfix("SimpleChoice", "HighlightSelected", typeof(MenuPatches), "OnSimpleChoiceMoved");

            install.Postfix("SimpleOption", "StartStep", typeof(MenuPatches), "OnSimpleOptionStart");
            install.Postfix("SimpleOption", "MoveInMenuSimple", typeof(MenuPatches), "OnSimpleOptionMoved");
            install.Postfix("SimpleOption", "HighlightSelected", typeof(MenuPatches), "OnSimpleOptionMoved");

            install.Postfix("MenuCredit", "StartStep", typeof(MenuPatches), "OnCreditsStart");
            install.Postfix("MenuCredit", "PopulateCredits", typeof(MenuPatches), "OnCreditsPopulated");

            // Language picker.
            install.Postfix("LanguageStep", "StartStep", typeof(MenuPatches), "OnLanguageStart");
            install.Postfix("LanguageStep", "ShowHideOrange", typeof(MenuPatches), "OnLanguageShown");

            install.Postfix("LanguageStep", "FinishStep", typeof(MenuPatches), "OnLanguageConfirmed");
        }

        private static void OnMainMenuStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MainMenu"))
            {
                return;
            }
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                // The screen is opened or refreshed with true, then its additional content is
                // hidden, and then it is refreshed again with false, in that order.
                MainMenuScreen.Instance.OpenOrRefresh(__instance, true);
                MainMenuScreen.Instance.HideAdditionalContent();
                MainMenuScreen.Instance.Refresh(false);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnMainMenuStart", ex);
            }
        }

        private static void OnMainMenuMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MainMenu"))
            {
                return;
            }
            try
            {
                // A move before the screen is up opens it; otherwise it just
                // follows the game's highlight.
                if (!ScreenStack.IsOpen(MainMenuScreen.Instance))
                {
                    // A move that arrives first opens the screen with false, where the start hook
                    // passes true.
                    MainMenuScreen.Instance.OpenOrRefresh(__instance, false);
                    return;
                }
                MainMenuScreen.Instance.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnMainMenuMoved", ex);
            }
        }

        private static void OnSimpleChoiceStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimpleChoice"))
            {
                return;
            }
            // Only a live SimpleChoice instance opens the shared ChoiceScreen.SimpleChoice.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                ChoiceScreen.SimpleChoice.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnSimpleChoiceStart", ex);
            }
        }

        private static void OnSimpleChoiceMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimpleChoice"))
            {
                return;
            }
            try
            {
                // The moved handler has no IsLive check, so a move that arrives before the start
                // hook opens the screen itself.
                if (!ScreenStack.IsOpen(ChoiceScreen.SimpleChoice))
                {
                    ChoiceScreen.SimpleChoice.OpenOrRefresh(__instance);
                    return;
                }
                ChoiceScreen.SimpleChoice.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnSimpleChoiceMoved", ex);
            }
        }

        private static void OnSimpleOptionStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimpleOption"))
            {
                return;
            }
            // Only a live SimpleOption instance opens the shared ChoiceScreen.SimpleOption.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                ChoiceScreen.SimpleOption.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnSimpleOptionStart", ex);
            }
        }

        private static void OnSimpleOptionMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimpleOption"))
            {
                return;
            }
            try
            {
                // As with SimpleChoice, a move that arrives first opens the screen, and later
                // moves are forwarded to it.
                if (!ScreenStack.IsOpen(ChoiceScreen.SimpleOption))
                {
                    ChoiceScreen.SimpleOption.OpenOrRefresh(__instance);
                    return;
                }
                ChoiceScreen.SimpleOption.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnSimpleOptionMoved", ex);
            }
        }

        private static void OnCreditsStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuCredit"))
            {
                return;
            }
            // Both credits hooks require IsLive before they reach CreditsScreen.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                CreditsScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnCreditsStart", ex);
            }
        }

        private static void OnCreditsPopulated(object __instance)
        {
            // IsInstanceOf also matches subclasses through the inheritance walk.
            if (!GameReflect.IsInstanceOf(__instance, "MenuCredit"))
            {
                return;
            }
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                // The instance whose credits were just populated is handed to the open credits
                // screen.
                CreditsScreen.Instance.OnPopulated(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnCreditsPopulated", ex);
            }
        }

        private static void OnLanguageStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LanguageStep"))
            {
                return;
            }
            // The language screen opens only for a live LanguageStep.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }
            try
            {
                LanguageScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnLanguageStart", ex);
            }
        }

        private static void OnLanguageShown(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LanguageStep"))
            {
                return;
            }
            try
            {
                // ShowHideOrange opens the screen if it is not yet open, and otherwise reports the
                // shown selection to it.
                if (!ScreenStack.IsOpen(LanguageScreen.Instance))
                {
                    LanguageScreen.Instance.OpenOrRefresh(__instance);
                    return;
                }
                LanguageScreen.Instance.OnSelectionShown(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnLanguageShown", ex);
            }
        }

        private static void OnLanguageConfirmed(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "LanguageStep"))
            {
                return;
            }
            try
            {
                // FinishStep is passed on as the chosen language being confirmed, with no IsLive
                // check.
                LanguageScreen.Instance.OnConfirmed(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("MenuPatches.OnLanguageConfirmed", ex);
            }
        }
    }
}
