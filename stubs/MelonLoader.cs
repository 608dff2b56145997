// Stand-in for MelonLoader, the mod loader: the mod's base class, its info attribute, preferences
// (a TOML file, read and written by the Tomlet package) and logger. Loading the mod and calling it
// every frame is the example host's part.
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using Tomlet;
using Tomlet.Exceptions;
using Tomlet.Models;

namespace MelonLoader
{
    public abstract class MelonMod
    {
        public virtual void OnInitializeMelon() { }
        public virtual void OnPreferencesLoaded() { }
        public virtual void OnUpdate() { }
        public virtual void OnLateUpdate() { }
    }

    /// <summary>Names the mod's class in its assembly; the loader loads only assemblies that carry it.</summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
        public string Author { get; }

        public MelonInfoAttribute(Type type, string name, string version, string author)
        {
            SystemType = type;
            Name = name;
            Version = version;
            Author = author;
        }
    }

    public static class MelonLogger
    {
        /// <summary>Writes the line to the console behind the calling mod's name.</summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Msg(string txt)
        {
            MelonInfoAttribute info = Assembly.GetCallingAssembly().GetCustomAttribute<MelonInfoAttribute>();
            Console.WriteLine($"[{info?.Name}] {txt}");
        }
    }

    /// <summary>The preferences file, UserData/MelonPreferences.cfg in the game's folder, a TOML table a category.</summary>
    public static class MelonPreferences
    {
        private static readonly List<MelonPreferences_Category> categories = new List<MelonPreferences_Category>();

        internal static string FilePath => Path.Combine(Directory.GetCurrentDirectory(), "UserData", "MelonPreferences.cfg");

        public static MelonPreferences_Category CreateCategory(string identifier)
        {
            MelonPreferences_Category category = new MelonPreferences_Category(identifier);
            categories.Add(category);
            return category;
        }

        /// <summary>Reads the file again into every entry. The loader then calls each mod's OnPreferencesLoaded.</summary>
        public static void Load()
        {
            foreach (MelonPreferences_Category category in categories)
            {
                category.Load();
            }
        }

        internal static TomlDocument ReadFile() => File.Exists(FilePath) ? TomlParser.ParseFile(FilePath) : TomlDocument.CreateEmpty();
    }

    public class MelonPreferences_Category
    {
        public string Identifier { get; }
        private readonly List<MelonPreferences_Entry> entries = new List<MelonPreferences_Entry>();
        private TomlTable saved;

        internal MelonPreferences_Category(string identifier)
        {
            Identifier = identifier;
            Load();
        }

        internal void Load()
        {
            TomlDocument file = MelonPreferences.ReadFile();
            saved = file.ContainsKey(Identifier) ? file.GetSubTable(Identifier) : null;
            foreach (MelonPreferences_Entry entry in entries)
            {
                entry.Load(saved);
            }
        }

        /// <summary>The entry takes the value that the file holds for it, if that is of its type, else the default.</summary>
        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name, string description)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T> { Identifier = identifier, Description = description, Value = default_value };
            entry.Load(saved);
            entries.Add(entry);
            return entry;
        }

        /// <summary>Writes this category's table, each description as a comment above its key; other tables stay.</summary>
        public void SaveToFile(bool printmsg)
        {
            TomlDocument file = MelonPreferences.ReadFile();
            TomlTable table = new TomlTable();
            foreach (MelonPreferences_Entry entry in entries)
            {
                table.PutValue(entry.Identifier, entry.Save());
            }
            file.Entries[Identifier] = table;
            Directory.CreateDirectory(Path.GetDirectoryName(MelonPreferences.FilePath));
            File.WriteAllText(MelonPreferences.FilePath, file.SerializedValue);
            if (printmsg)
            {
                Console.WriteLine($"Saved {Identifier} to {MelonPreferences.FilePath}");
            }
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string Description { get; internal set; }
        internal abstract void Load(TomlTable table);
        internal abstract TomlValue Save();
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        internal override void Load(TomlTable table)
        {
            if (table != null && table.TryGetValue(Identifier, out TomlValue stored))
            {
                try
                {
                    Value = TomletMain.To<T>(stored);
                }
                catch (TomlException)
                {
                }
            }
        }

        internal override TomlValue Save()
        {
            // A float is written as its shortest decimal form (0.1, not 0.10000000149011612).
            TomlValue value = Value is float f ? new TomlDouble((double)(decimal)f) : TomletMain.ValueFrom(Value);
            value.Comments.PrecedingComment = Description;
            return value;
        }
    }
}
