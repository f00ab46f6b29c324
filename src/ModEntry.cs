using System;
using HarmonyLib;
using MelonLoader;
using UnityEngine;

[assembly: MelonInfo(typeof(VI_Millionaire.ModEntry), "VI Millionaire", "1.0.0", "norvario")]

namespace VI_Millionaire
{
    public class ModEntry : MelonMod
    {
        private const string HarmonyId = "com.norvario.vimillionaire";

        private HarmonyLib.Harmony harmony;

        public override void OnInitializeMelon()
        {
            Log.Info("Starting up.");

            // Settings are loaded first, because the console preference and everything after it
            // read them.
            AccessSettings.Initialize();

            // Speech needs the console only when explicitly asked to, so the player can hide it.
            ConsoleWindow.ApplyPreference();

            TolkHelper.Initialize();
            // Without speech the mod returns before patching, so no hooks are installed and the
            // router stays disabled.
            if (!TolkHelper.IsActive)
            {
                Log.Error("No speech output available. The mod will stay inactive so the game keeps working normally.");
                Log.Error("Check that Tolk.dll sits next to the game executable and that your screen reader is running.");
                return;
            }

            harmony = new HarmonyLib.Harmony(HarmonyId);

            // A patch failure is logged but does not stop startup, so the mod still speaks on
            // whichever hooks did install.
            try { GameHooks.InstallAll(harmony); }
            catch (Exception ex) { Log.Exception("ModEntry.InstallAll", ex); }

            // The router is enabled only after the hooks are in, so no event is routed before its
            // patch exists.
            AccessRouter.Enabled = true;

            Speech.Say(Loc.Get(Str.ModReady), SpeechPriority.High);

            var status = GameHooks.StatusLine();
            if (!string.IsNullOrEmpty(status))
                Speech.Say(status, SpeechPriority.Normal);

            // Flushed at once so the ready message is heard now and does not wait for the first
            // late update.
            Speech.Flush();
        }

        public override void OnDeinitializeMelon()
        {
            // Disabled first, so no event arriving during teardown reaches a screen that is being
            // reset.
            AccessRouter.Enabled = false;

            try { ScreenStack.ResetAll(); }
            catch (Exception ex) { Log.Exception("ModEntry.ResetAll", ex); }

            try { if (harmony != null) harmony.UnpatchAll(HarmonyId); }
            catch (Exception ex) { Log.Exception("ModEntry.UnpatchAll", ex); }

            Log.FlushSuppressed();
            // The speech library shuts down last, after everything that might still speak or log.
            TolkHelper.Shutdown();
        }

        public override void OnUpdate()
        {
            AccessRouter.EnsureTick();
        }

        public override void OnLateUpdate()
        {
            // Speak once per rendered frame, after any state change, rather than per event.
            AccessRouter.FlushSpeech();
        }

        public override void OnSceneWasInitialized(int buildIndex, string sceneName)
        {
            // The timing report is consumed here, so each scene's log line covers only the time
            // since the last one.
            Log.Debug("Scene initialised: " + sceneName + " (" + buildIndex + "). " + AccessRouter.ConsumeTimingReport());

            // A scene change tears screens down, so drop anything the router was still holding open.
            ScreenStack.ResetAll();

            // Game state is cleared after the screens, so no screen reset reads state from the old
            // scene.
            GameState.Reset();

            // A new scene is a fresh run, so any watched game forgets its last read state.
            GameplayWatcher.Reset();

            // Do not let a hold from one panel carry over into the next scene.
            AccessRouter.ResetRepeat();

            // Menu flow is reset before the load screen is reopened, so the reopened navigator
            // starts from a fresh flow.
            MenuFlow.Reset();

            // Bringing the load navigator back up keeps the listing available on the screen that is
            // actually showing.
            try { LoadScreenReader.Instance.ReopenIfShowing(); }
            catch (Exception ex) { Log.Exception("ModEntry.ReopenLoadScreen", ex); }

            Gameplay.Reset();
        }

        public override void OnPreferencesSaved()
        {
            // Reloaded when preferences are saved, so setting changes take effect without a
            // restart.
            AccessSettings.Reload();
        }

        /// <summary>
        /// Optional visible label for sighted helpers. Off by default, so it costs nothing for a
        /// blind player and never draws over the game for anyone else unless they ask for it.
        /// </summary>
        public override void OnGUI()
        {
            if (!AccessSettings.ShowOverlay) return;
            if (!AccessRouter.Enabled) return;

            var screen = ScreenStack.Top;
            if (screen == null) return;

            try
            {
                var previous = GUI.color;
                var rect = new Rect(10f, 10f, 360f, 24f);

                GUI.color = new Color(0f, 0f, 0f, 0.75f);
                GUI.Box(rect, "");
                GUI.color = Color.white;
                GUI.Label(new Rect(rect.x + 6f, rect.y + 4f, rect.width - 12f, rect.height), "Access: " + screen.Name);

                // The previous GUI colour is restored, so later OnGUI drawing keeps its own
                // colour.
                GUI.color = previous;
            }
            catch { }
        }
    }
}
