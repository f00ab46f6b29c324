using System;
using System.Collections.Generic;
using System.IO;
using HarmonyLib;
using Host;
using MelonLoader;
using VI_Millionaire;
using Xunit;

// The mod keeps static state, so its tests run one at a time.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Tests
{
    /// <summary>
    /// One start of the mod in the stand-in game through the host's runner, with what reaches the
    /// speech library recorded. Preferences go back to their defaults unless kept.
    /// </summary>
    public sealed class Session : IDisposable
    {
        private static readonly List<string> spoken = new List<string>();
        private readonly TextWriter console = Console.Out;
        private bool stopped;

        static Session()
        {
            if (File.Exists(MelonPreferences.FilePath)) File.Delete(MelonPreferences.FilePath);
            new Harmony("tests.spoken").Patch(AccessTools.Method(typeof(TolkHelper), "Output"),
                postfix: new HarmonyMethod(typeof(Session), nameof(Heard)));
        }

        private static void Heard(string text, bool __result)
        {
            if (__result) spoken.Add(text);
        }

        public Session(bool keepPreferences = false)
        {
            if (!keepPreferences)
                foreach (var category in MelonPreferences.Categories)
                    foreach (var entry in category.Entries) entry.ResetToDefault();
            if (!Speech.Enabled) Speech.ToggleEnabled();
            Speech.Reset();
            Loc.Current = Loc.Lang.English;
            GameState.Reset();
            AccessRouter.ContextHandlers.Clear();
            spoken.Clear();

            Console.SetOut(Output);
            Runner = new Runner(Output);
            Runner.Start();
            // A frame runs first, so nothing the mod cached in the last session's frame is read.
            Runner.Execute("wait 1");
        }

        public StringWriter Output { get; } = new StringWriter();

        public Runner Runner { get; }

        public IList<string> Spoken => spoken;

        /// <summary>Runs host commands and gives back what was spoken meanwhile, a line each.</summary>
        public string Run(params string[] commands)
        {
            int from = spoken.Count;
            foreach (string command in commands) Runner.Execute(command);
            return string.Join("\n", spoken.GetRange(from, spoken.Count - from));
        }

        /// <summary>The host's end of input: preferences saved, the mod deinitialised.</summary>
        public void Stop()
        {
            if (stopped) return;
            stopped = true;
            Runner.Stop();
            Console.SetOut(console);
        }

        public void Dispose() => Stop();
    }
}
