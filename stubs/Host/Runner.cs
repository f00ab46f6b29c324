// Stand-in for the host's part of the game with its mod loader. It is neither: it builds the
// stand-in scene, finds the mod through its MelonInfo attribute, runs frames on a fixed clock and
// turns command lines into key presses, game calls, preference saves and scene changes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Reflection;
using MelonLoader;
using UnityEngine;

namespace Host
{
    public sealed class Runner
    {
        public const string ModAssembly = "VI_Millionaire";
        public const float FrameSeconds = 0.05f;

        private readonly TextWriter output;
        private readonly Dictionary<Type, MethodInfo> updates = new Dictionary<Type, MethodInfo>();
        private string lastLabel;
        private int sceneIndex;

        public Runner(TextWriter output)
        {
            this.output = output;
        }

        public MelonMod Mod { get; private set; }

        public void Start()
        {
            Application.dataPath = Path.Combine(AppContext.BaseDirectory, "Game_Data");
            GameScene.Build();

            var info = Assembly.Load(ModAssembly).GetCustomAttribute<MelonInfoAttribute>();
            Mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            MelonMod.RegisteredMelons.Add(Mod);
            output.WriteLine("HOST: loaded " + info.Name + " " + info.Version + " by " + info.Author);
            Mod.OnInitializeMelon();
        }

        /// <summary>Preferences are saved on the way out, as the loader does when the game quits.</summary>
        public void Stop()
        {
            MelonPreferences.Save();
            Mod.OnDeinitializeMelon();
            MelonMod.RegisteredMelons.Remove(Mod);
        }

        public void Execute(string line)
        {
            line = line.Trim();
            if (line.Length == 0 || line.StartsWith("#")) return;

            string[] words = line.Split((char[])null, StringSplitOptions.RemoveEmptyEntries);
            try
            {
                switch (words[0])
                {
                    case "wait":
                        Frames(int.Parse(words[1]), null, new KeyCode[0]);
                        return;
                    case "hold":
                        Frames(int.Parse(words[2]), words[1], Chord(words[1]));
                        return;
                    case "prefs":
                        SetPreference(words[1], string.Join(" ", words, 2, words.Length - 2));
                        break;
                    case "scene":
                        // Objects are kept as they are and buildIndex only counts scene commands;
                        // in MelonLoader it is the loaded scene's build index, OnSceneWasLoaded is
                        // called before this, and a normal Unity scene load destroys the old
                        // scene's objects.
                        Mod.OnSceneWasInitialized(sceneIndex++, words[1]);
                        break;
                    default:
                        if (!words[0].Contains(".")) { Frames(1, words[0], Chord(words[0])); return; }
                        CallGame(words);
                        break;
                }
            }
            catch (Exception ex)
            {
                output.WriteLine("HOST: " + line + ": " + (ex.InnerException ?? ex).Message);
            }
            Frame(new KeyCode[0], new KeyCode[0]);
        }

        /// <summary>Runs frames with the chord held; its key goes down on the first.</summary>
        private void Frames(int count, string chord, KeyCode[] held)
        {
            for (int i = 0; i < count; i++)
                Frame(held, i == 0 && chord != null ? new[] { held[held.Length - 1] } : new KeyCode[0]);
        }

        /// <summary>"Shift+Comma" is Shift held with Comma last.</summary>
        private static KeyCode[] Chord(string chord)
        {
            string[] parts = chord.Split('+');
            var keys = new KeyCode[parts.Length];
            for (int i = 0; i < parts.Length; i++)
            {
                string part = parts[i];
                if (i < parts.Length - 1 && (part == "Shift" || part == "Alt" || part == "Control" || part == "Ctrl"))
                    part = "Left" + (part == "Ctrl" ? "Control" : part);
                keys[i] = (KeyCode)Enum.Parse(typeof(KeyCode), part, true);
            }
            return keys;
        }

        public void Frame(IEnumerable<KeyCode> held, IEnumerable<KeyCode> pressed)
        {
            Time.Advance(FrameSeconds);
            Input.SetFrame(held, pressed);
            Mod.OnUpdate();
            foreach (var live in UnityEngine.Object.FindObjectsOfType(typeof(MonoBehaviour)))
            {
                MethodInfo update = Update(live.GetType());
                if (update != null && ((Behaviour)live).enabled) update.Invoke(live, null);
            }
            Mod.OnLateUpdate();

            GUI.ClearFrame();
            // OnGUI runs once a frame here, while Unity calls OnGUI several times a frame, once
            // for each GUI event such as layout and repaint.
            Mod.OnGUI();
            if (GUI.LastLabel != lastLabel && GUI.LastLabel != null) output.WriteLine("GUI: " + GUI.LastLabel);
            lastLabel = GUI.LastLabel;
        }

        private MethodInfo Update(Type type)
        {
            MethodInfo update;
            if (!updates.TryGetValue(type, out update))
                updates[type] = update = type.GetMethod("Update", BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null);
            return update;
        }

        private void SetPreference(string name, string value)
        {
            foreach (var category in MelonPreferences.Categories)
            {
                foreach (var entry in category.Entries)
                {
                    if (entry.Identifier != name && category.Identifier + "." + entry.Identifier != name) continue;
                    entry.BoxedValue = Convert.ChangeType(value, entry.GetReflectedType(), CultureInfo.InvariantCulture);
                    MelonPreferences.Save();
                    return;
                }
            }
            output.WriteLine("HOST: no preference " + name);
        }

        /// <summary>"Type.Method 1 true" runs on the live object of that game type, an active one first.</summary>
        private void CallGame(string[] words)
        {
            int dot = words[0].LastIndexOf('.');
            Type type = typeof(GameScene).Assembly.GetType(words[0].Substring(0, dot), true);
            string name = words[0].Substring(dot + 1);

            object target = null;
            foreach (var candidate in UnityEngine.Object.FindObjectsOfType(type, true))
            {
                if (target == null) target = candidate;
                if (((Component)candidate).gameObject.activeInHierarchy) { target = candidate; break; }
            }
            if (target == null) throw new InvalidOperationException("no " + type.Name + " in the scene");

            foreach (var method in type.GetMethods(BindingFlags.Instance | BindingFlags.Public))
            {
                ParameterInfo[] parameters = method.GetParameters();
                if (method.Name != name || parameters.Length != words.Length - 1) continue;

                var args = new object[parameters.Length];
                for (int i = 0; i < args.Length; i++)
                {
                    Type wanted = parameters[i].ParameterType;
                    args[i] = wanted.IsEnum
                        ? Enum.Parse(wanted, words[i + 1], true)
                        : Convert.ChangeType(words[i + 1], wanted, CultureInfo.InvariantCulture);
                }
                method.Invoke(target, args);
                return;
            }
            throw new MissingMethodException(type.Name, name);
        }
    }
}
