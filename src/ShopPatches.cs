/*
 * Keeps the mod's shop, pack selection and buy prompt screens in step with the game's shop menus.
 * Start and highlight methods of MenuShop and PackSelection open or update their screens. The
 * PackSelection buy highlight opens a prompt named after the item the mod's pack screen has as
 * current. Events from SimplePackHandler, one per pack, are forwarded to the pack selection
 * screen. A prefix on the pack move can skip the game's move while GridNavigation asks for it with
 * an arrow held. Every handler checks the instance type first and logs exceptions under its own
 * name.
 */
using System;

namespace VI_Millionaire
{
    // Gives the shop, the pack selection and its buy prompt their own screens.
    internal static class ShopPatches
    {
        public static void RegisterHooks(HookInstaller install)
        {
            install.Postfix("MenuShop", "StartStep", typeof(ShopPatches), "OnShopStart");
            install.Postfix("MenuShop", "HighlightSelected", typeof(ShopPatches), "OnShopMoved");
            install.Postfix("MenuShop", "HighlightBuy", typeof(ShopPatches), "OnShopBuyPrompt");

            install.Postfix("PackSelection", "StartStep", typeof(ShopPatches), "OnPacksStart");
            install.Postfix("PackSelection", "HighlightSelected", typeof(ShopPatches), "OnPacksMoved");
            // The prefix targets MoveInMenuPack, while pack moves are announced from the
            // HighlightSelected postfix above.
            install.Prefix("PackSelection", "MoveInMenuPack", typeof(ShopPatches), "LinearPackMove");

            install.Postfix("PackSelection", "HighlightBuy", typeof(ShopPatches), "OnPacksBuyPrompt");
            install.Postfix("PackSelection", "ResetHighlightBuy", typeof(ShopPatches), "OnPacksBuyClosed");

            install.Postfix("SimplePackHandler", "Activate", typeof(ShopPatches), "OnPackActivated");
            install.Postfix("SimplePackHandler", "DeActivate", typeof(ShopPatches), "OnPackDeactivated");
            install.Postfix("SimplePackHandler", "Buy", typeof(ShopPatches), "OnPackBought");
        }

        // --- Shop -------------------------------------------------------

        private static void OnShopStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuShop"))
            {
                return;
            }

            // Instances rejected by GameReflect.IsLive never open the shop screen.
            if (!GameReflect.IsLive(__instance))
            {
                return;
            }

            try
            {
                // The shop opens through Open, whereas the pack selection below opens through
                // OpenOrRefresh.
                ShopScreen.Instance.Open(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnShopStart", ex);
            }
        }

        private static void OnShopMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuShop"))
            {
                return;
            }

            try
            {
                ShopScreen.Instance.OnHighlightSelected(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnShopMoved", ex);
            }
        }

        private static void OnShopBuyPrompt(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "MenuShop"))
            {
                return;
            }

            try
            {
                ShopScreen.Instance.OnHighlightBuy(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnShopBuyPrompt", ex);
            }
        }

        // --- Box office --------------------------------------------------

        private static void OnPacksStart(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "PackSelection"))
            {
                return;
            }

            if (!GameReflect.IsLive(__instance))
            {
                return;
            }

            // The pack selection opens only when the instance is live, no menu load is running and
            // MenuFlow reports this instance as the sub-step being shown. If any check fails, the
            // screen stays closed.
            if (MenuFlow.IsLoading)
            {
                return;
            }

            if (!MenuFlow.IsShowingSubStep(__instance))
            {
                return;
            }

            try
            {
                PackSelectionScreen.Instance.OpenOrRefresh(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPacksStart", ex);
            }
        }

        private static void OnPacksMoved(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "PackSelection"))
            {
                return;
            }

            try
            {
                // While the screen is closed, a highlight move opens it under the same three
                // checks as OnPacksStart, so the screen can open from a move as well as from
                // StartStep.
                if (!ScreenStack.IsOpen(PackSelectionScreen.Instance))
                {
                    if (!GameReflect.IsLive(__instance))
                    {
                        return;
                    }

                    if (MenuFlow.IsLoading)
                    {
                        return;
                    }

                    if (!MenuFlow.IsShowingSubStep(__instance))
                    {
                        return;
                    }

                    PackSelectionScreen.Instance.OpenOrRefresh(__instance);
                    return;
                }

                // Once the screen is open, moves go straight to OnGameMoved without those checks.
                PackSelectionScreen.Instance.OnGameMoved(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPacksMoved", ex);
            }
        }

        // Skips the game's own pack move while an arrow is held and the mod's navigation suppresses it.
        private static bool LinearPackMove(object __instance)
        {
            try
            {
                if (!GameReflect.IsInstanceOf(__instance, "PackSelection"))
                {
                    // Returning true lets the game's move run, both for a mismatched instance and,
                    // below, on any exception.
                    return true;
                }

                // Unlike the options pages, which use ShouldSuppressVertical, this uses the
                // arrow-held check.
                return !GridNavigation.ShouldSuppressWhileArrowHeld(PackSelectionScreen.Instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.LinearPackMove", ex);
                return true;
            }
        }

        private static void OnPacksBuyPrompt(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "PackSelection"))
            {
                return;
            }

            try
            {
                // The prompt is named from the mod's current item rather than from the game; with
                // no current item the label is empty.
                AccessItem current = PackSelectionScreen.Instance.Current;
                PackBuyPromptScreen.Instance.OpenOrFollow(__instance, current == null ? "" : current.Label);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPacksBuyPrompt", ex);
            }
        }

        private static void OnPacksBuyClosed(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "PackSelection"))
            {
                return;
            }

            try
            {
                PackBuyPromptScreen.Instance.CloseFromGame();
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPacksBuyClosed", ex);
            }
        }

        private static void OnPackActivated(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimplePackHandler"))
            {
                return;
            }

            try
            {
                // Per-pack events come from SimplePackHandler instances rather than PackSelection.
                // They are forwarded without the open checks used by OnPacksMoved.
                PackSelectionScreen.Instance.OnPackActivated(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPackActivated", ex);
            }
        }

        private static void OnPackDeactivated(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimplePackHandler"))
            {
                return;
            }

            try
            {
                PackSelectionScreen.Instance.OnPackDeactivated(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPackDeactivated", ex);
            }
        }

        private static void OnPackBought(object __instance)
        {
            if (!GameReflect.IsInstanceOf(__instance, "SimplePackHandler"))
            {
                return;
            }

            try
            {
                PackSelectionScreen.Instance.OnPackBought(__instance);
            }
            catch (Exception ex)
            {
                Log.Exception("ShopPatches.OnPackBought", ex);
            }
        }
    }
}
