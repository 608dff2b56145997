// Stand-in for MelonLoader, the mod loader: the mod's base class, its info attribute, preferences
// and logger. Loading the mod and calling it every frame is the example host's part.
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;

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

    public static class MelonPreferences
    {
        public static MelonPreferences_Category CreateCategory(string identifier) => new MelonPreferences_Category(identifier);
    }

    public class MelonPreferences_Category
    {
        public string Identifier { get; }
        private readonly List<MelonPreferences_Entry> entries = new List<MelonPreferences_Entry>();

        internal MelonPreferences_Category(string identifier) { Identifier = identifier; }

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T default_value, string display_name, string description)
        {
            MelonPreferences_Entry<T> entry = new MelonPreferences_Entry<T> { Identifier = identifier, Description = description, Value = default_value };
            entries.Add(entry);
            return entry;
        }

        public void SaveToFile(bool printmsg)
        {
        }
    }

    public abstract class MelonPreferences_Entry
    {
        public string Identifier { get; internal set; }
        public string Description { get; internal set; }
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }
    }
}
