// Stand-in for the MelonLoader mod loader (assembly MelonLoader). It is not MelonLoader: it holds the
// mod base class and its lifecycle, the logger, typed preferences kept in a TOML file, and the
// attribute a loader reads to find the mod. The host calls the lifecycle.
using System;
using System.Collections.Generic;
using System.IO;
using Tomlyn;
using Tomlyn.Model;

namespace MelonLoader
{
    [AttributeUsage(AttributeTargets.Assembly)]
    public sealed class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }
    }

    public abstract class MelonMod
    {
        /// <summary>The mods the host has loaded; preference saves are announced to each.</summary>
        public static readonly List<MelonMod> RegisteredMelons = new List<MelonMod>();

        public virtual void OnInitializeMelon() { }
        public virtual void OnDeinitializeMelon() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
        public virtual void OnGUI() { }
        public virtual void OnSceneWasInitialized(int buildIndex, string sceneName) { }
        public virtual void OnPreferencesSaved() { }
    }

    public static class MelonLogger
    {
        /// <summary>
        /// Lines go only to standard output with a level prefix; MelonLoader's logger also prefixes
        /// the time and the mod's name and writes its log file.
        /// </summary>
        public static void Msg(string message) => Console.WriteLine("INFO: " + message);
        public static void Warning(string message) => Console.WriteLine("WARN: " + message);
        public static void Error(string message) => Console.WriteLine("ERROR: " + message);
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; protected set; }
        public abstract object BoxedValue { get; set; }
        public abstract Type GetReflectedType();
        public abstract void ResetToDefault();
    }

    public sealed class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        internal MelonPreferences_Entry(string identifier, T defaultValue)
        {
            Identifier = identifier;
            DefaultValue = defaultValue;
            Value = defaultValue;
        }

        public T Value { get; set; }
        public T DefaultValue { get; }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }

        public override Type GetReflectedType() => typeof(T);

        public override void ResetToDefault() => Value = DefaultValue;
    }

    public sealed class MelonPreferences_Category
    {
        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
        }

        public string Identifier { get; }
        public List<MelonPreferences_Entry> Entries { get; } = new List<MelonPreferences_Entry>();

        /// <summary>An entry takes the value the preferences file holds for it, else its default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name = null, string description = null)
        {
            foreach (var existing in Entries)
                if (existing.Identifier == identifier) return (MelonPreferences_Entry<T>)existing;

            var entry = new MelonPreferences_Entry<T>(identifier, default_value);
            if (MelonPreferences.Stored(Identifier, identifier, out object stored))
            {
                try { entry.BoxedValue = stored; }
                catch (Exception ex) { MelonLogger.Warning("Preference " + Identifier + "." + identifier + " kept its default: " + ex.Message); }
            }
            Entries.Add(entry);
            return entry;
        }
    }

    public static class MelonPreferences
    {
        public static readonly List<MelonPreferences_Category> Categories = new List<MelonPreferences_Category>();

        private static TomlTable file;

        /// <summary>
        /// The file lies beside the host's binaries; MelonLoader keeps
        /// UserData/MelonPreferences.cfg in the game's folder.
        /// </summary>
        public static string FilePath => Path.Combine(AppContext.BaseDirectory, "UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category CreateCategory(string identifier, string display_name = null)
        {
            foreach (var existing in Categories)
                if (existing.Identifier == identifier) return existing;

            var category = new MelonPreferences_Category(identifier);
            Categories.Add(category);
            return category;
        }

        /// <summary>Writes every entry to the file, then tells each loaded mod that preferences were saved.</summary>
        public static void Save()
        {
            var root = new TomlTable();
            foreach (var category in Categories)
            {
                var table = new TomlTable();
                foreach (var entry in category.Entries) table[entry.Identifier] = entry.BoxedValue;
                root[category.Identifier] = table;
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, TomlSerializer.Serialize(root));
            file = root;

            foreach (var mod in MelonMod.RegisteredMelons) mod.OnPreferencesSaved();
        }

        /// <summary>The file is read once, when the first entry asks for its stored value.</summary>
        internal static bool Stored(string category, string entry, out object value)
        {
            value = null;
            if (file == null)
            {
                file = new TomlTable();
                if (File.Exists(FilePath))
                {
                    try { file = TomlSerializer.Deserialize<TomlTable>(File.ReadAllText(FilePath)); }
                    catch (Exception ex) { MelonLogger.Error("Could not read " + FilePath + ": " + ex.Message); }
                }
            }
            return file.TryGetValue(category, out object table) && table is TomlTable t && t.TryGetValue(entry, out value);
        }
    }
}
