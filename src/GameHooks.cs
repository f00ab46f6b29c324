using HarmonyLib;

namespace VI_Millionaire
{
    /// <summary>
    /// Installs every group of game hooks through one HookInstaller, so its counts cover the
    /// whole mod.
    /// </summary>
    public static class GameHooks
    {
        private static HookInstaller installer;

        public static void InstallAll(Harmony harmony)
        {
            installer = new HookInstaller(harmony);
            GameplayPatches.RegisterHooks(installer);
            LoadScreenPatches.RegisterHooks(installer);
            MenuPatches.RegisterHooks(installer);
            OnlinePatches.RegisterHooks(installer);
            OptionPatches.RegisterHooks(installer);
            ShopPatches.RegisterHooks(installer);
            Log.Info("Hooks installed: " + installer.Applied + ", skipped: " + installer.Skipped + ".");
        }

        /// <summary>Empty when every hook went in; otherwise how many this game build did not accept.</summary>
        public static string StatusLine()
        {
            if (installer == null || installer.Skipped == 0) return "";
            return Loc.Format(Str.HooksSkipped, installer.Skipped, installer.Applied + installer.Skipped);
        }
    }
}
