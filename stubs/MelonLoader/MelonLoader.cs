// Stand-in for MelonLoader, the mod loader that runs the mod inside the game: only the members that
// the mod and the game stand-in (stubs/Game) call. It is not the real loader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;

namespace MelonLoader
{
    /// <summary>
    /// Declares a mod assembly's mod type, name and version to the loader.
    /// </summary>
    [AttributeUsage(AttributeTargets.Assembly)]
    public class MelonInfoAttribute : Attribute
    {
        public MelonInfoAttribute(Type type, string name, string version)
        {
            SystemType = type;
            Name = name;
            Version = version;
        }

        public Type SystemType { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>
    /// Base of every mod. The loader sets Info and MelonAssembly and registers the mod.
    /// </summary>
    public abstract class MelonMod
    {
        public static readonly List<MelonMod> RegisteredMelons = new List<MelonMod>();

        public MelonInfoAttribute Info { get; set; }
        public MelonAssembly MelonAssembly { get; set; }

        public virtual void OnInitializeMelon()
        {
        }

        public virtual void OnUpdate()
        {
        }
    }

    public class MelonAssembly
    {
        public Assembly Assembly { get; set; }

        /// <summary>
        /// Loads a mod assembly from a path, creates the mod that its MelonInfo names and registers
        /// it. An assembly without MelonInfo, such as a library beside the mods, gives null.
        /// </summary>
        public static MelonMod Load(string path)
        {
            Assembly assembly = Assembly.LoadFrom(Path.GetFullPath(path));
            MelonInfoAttribute info = assembly.GetCustomAttribute<MelonInfoAttribute>();
            if (info == null)
            {
                return null;
            }
            var mod = (MelonMod)Activator.CreateInstance(info.SystemType);
            mod.Info = info;
            mod.MelonAssembly = new MelonAssembly { Assembly = assembly };
            MelonMod.RegisteredMelons.Add(mod);
            return mod;
        }
    }

    public static class MelonLogger
    {
        public static void Msg(string text) => Console.WriteLine($"[Msg] {text}");

        public static void Warning(string text) => Console.WriteLine($"[Warning] {text}");

        public static void Error(string text) => Console.WriteLine($"[Error] {text}");
    }

    /// <summary>
    /// Runs coroutines on the game's frames: yield return null waits one frame, and a yielded
    /// IEnumerator runs to its end before the one that yielded it goes on.
    /// </summary>
    public static class MelonCoroutines
    {
        private static readonly List<Stack<IEnumerator>> running = new List<Stack<IEnumerator>>();

        public static void Start(IEnumerator routine)
        {
            var stack = new Stack<IEnumerator>();
            stack.Push(routine);
            running.Add(stack);
        }

        /// <summary>
        /// One frame's step, called by the host once a frame.
        /// </summary>
        public static void Process()
        {
            foreach (Stack<IEnumerator> stack in running.ToArray())
            {
                while (stack.Count > 0)
                {
                    IEnumerator top = stack.Peek();
                    if (!top.MoveNext())
                    {
                        stack.Pop();
                    }
                    else if (top.Current is IEnumerator inner)
                    {
                        stack.Push(inner);
                    }
                    else
                    {
                        break;
                    }
                }
                if (stack.Count == 0)
                {
                    running.Remove(stack);
                }
            }
        }
    }

    /// <summary>
    /// Keeps the preferences in UserData/MelonPreferences.cfg: a [category] line, then one
    /// Entry = "value" line for each entry.
    /// </summary>
    public static class MelonPreferences
    {
        private const string FILE = "UserData/MelonPreferences.cfg";
        private static readonly List<MelonPreferences_Category> categories = new List<MelonPreferences_Category>();
        private static DateTime readAt;

        public static MelonPreferences_Category CreateCategory(string identifier, string displayName)
        {
            categories.RemoveAll(category => category.Identifier == identifier);
            var created = new MelonPreferences_Category { Identifier = identifier };
            categories.Add(created);
            return created;
        }

        /// <summary>
        /// Called by the host once a frame: when the file changed since it was last read or
        /// written, each entry that it holds takes its value.
        /// </summary>
        public static void Load()
        {
            DateTime writtenAt = File.GetLastWriteTimeUtc(FILE);
            if (!File.Exists(FILE) || writtenAt == readAt)
            {
                return;
            }
            readAt = writtenAt;
            string section = null;
            foreach (string raw in File.ReadAllLines(FILE))
            {
                string line = raw.Trim();
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line[1..^1];
                }
                else if (equals > 0)
                {
                    categories.Find(category => category.Identifier == section)?.Entries
                        .Find(entry => entry.Identifier == line[..equals].Trim())
                        ?.Parse(line[(equals + 1)..].Trim().Trim('"'));
                }
            }
        }

        /// <summary>
        /// Reads the file's values for a new entry, then writes every entry back, so the file
        /// shows the defaults too.
        /// </summary>
        internal static void Register()
        {
            readAt = default;
            Load();
            var text = new StringBuilder();
            foreach (MelonPreferences_Category category in categories)
            {
                text.AppendLine($"[{category.Identifier}]");
                category.Entries.ForEach(entry => text.AppendLine($"{entry.Identifier} = \"{entry.Text}\""));
            }
            Directory.CreateDirectory(Path.GetDirectoryName(FILE));
            File.WriteAllText(FILE, text.ToString());
            readAt = File.GetLastWriteTimeUtc(FILE);
        }
    }

    public class MelonPreferences_Category
    {
        internal string Identifier;
        internal readonly List<MelonPreferences_Entry> Entries = new List<MelonPreferences_Entry>();

        public MelonPreferences_Entry<T> CreateEntry<T>(string identifier, T defaultValue, string displayName, string description)
        {
            var entry = new MelonPreferences_Entry<T> { Identifier = identifier, Value = defaultValue };
            Entries.Add(entry);
            MelonPreferences.Register();
            return entry;
        }
    }

    public abstract class MelonPreferences_Entry
    {
        internal string Identifier;

        internal abstract string Text { get; }

        internal abstract void Parse(string text);
    }

    public class MelonPreferences_Entry<T> : MelonPreferences_Entry
    {
        public T Value { get; set; }

        internal override string Text => Value?.ToString();

        internal override void Parse(string text)
        {
            Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true) : (T)Convert.ChangeType(text, typeof(T));
        }
    }
}
