// Stand-in for BepInEx: a small working replacement of what the plugin calls (plugin base class,
// logging, the text config file) and of the loader (Paths, Chainloader) that starts the plugin.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public string GUID { get; }
        public string Name { get; }
        public Version Version { get; }
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID; this.Name = Name; this.Version = new Version(Version);
        }
    }

    public static class Paths
    {
        public static string BepInExRootPath { get; private set; }
        public static string ConfigPath { get; private set; }
        public static string PluginPath { get; private set; }

        /// <summary>Loader: the BepInEx folder (config and log go below it) and the folder holding the plugins.</summary>
        public static void SetPaths(string bepInExRoot, string pluginPath)
        {
            BepInExRootPath = bepInExRoot;
            ConfigPath = Path.Combine(bepInExRoot, "config");
            PluginPath = pluginPath;
            Directory.CreateDirectory(ConfigPath);
        }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        public ConfigFile Config { get; }
        protected ManualLogSource Logger { get; }

        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)GetType().GetCustomAttributes(typeof(BepInPlugin), false).First();
            Logger = BepInEx.Logging.Logger.CreateLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, meta.GUID + ".cfg"), false, meta);
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public string SourceName { get; }
        public ManualLogSource(string name) { SourceName = name; }
        private void Log(string level, object data)
        {
            string line = $"[{level,-7}:{SourceName,10}] {data}";
            System.Console.WriteLine(line);
            // Each line is appended to LogOutput.log, and nothing here ever clears that file, so
            // it grows from one run to the next. BepInEx starts a fresh log file at each launch.
            if (Paths.BepInExRootPath != null) File.AppendAllText(Path.Combine(Paths.BepInExRootPath, "LogOutput.log"), line + Environment.NewLine);
        }
        public void LogInfo(object data) => Log("Info", data);
        public void LogWarning(object data) => Log("Warning", data);
    }

    public static class Logger
    {
        public static ManualLogSource CreateLogSource(string sourceName) => new ManualLogSource(sourceName);
    }
}

namespace BepInEx.Bootstrap
{
    /// <summary>Loads every plugin found in Paths.PluginPath onto its own GameObject.</summary>
    public static class Chainloader
    {
        private static readonly Dictionary<string, BaseUnityPlugin> Loaded = new Dictionary<string, BaseUnityPlugin>();
        private static readonly ManualLogSource Log = BepInEx.Logging.Logger.CreateLogSource("BepInEx");

        public static void Start()
        {
            // Only DLLs lying directly in the plugin folder are scanned here, while BepInEx also
            // searches its subfolders.
            foreach (string file in Directory.GetFiles(Paths.PluginPath, "*.dll"))
            {
                Type[] types;
                try
                {
                    Assembly asm = AppDomain.CurrentDomain.GetAssemblies().FirstOrDefault(a => !a.IsDynamic && a.Location == file) ?? Assembly.LoadFrom(file);
                    types = asm.GetTypes();
                }
                catch (Exception) { continue; }
                foreach (Type t in types.Where(t => typeof(BaseUnityPlugin).IsAssignableFrom(t) && !t.IsAbstract))
                {
                    var meta = (BepInPlugin)t.GetCustomAttributes(typeof(BepInPlugin), false).FirstOrDefault();
                    // A repeated GUID is skipped without a message and the first one found wins.
                    // BepInEx compares versions for duplicates and also checks dependencies and
                    // incompatibilities, which this stub does not.
                    if (meta == null || Loaded.ContainsKey(meta.GUID)) continue;
                    Log.LogInfo($"Loading [{meta.Name} {meta.Version}]");
                    // BepInEx instead adds every plugin as a component of one shared manager
                    // GameObject.
                    var go = new GameObject(meta.GUID);
                    Loaded[meta.GUID] = (BaseUnityPlugin)go.AddComponent(t);
                }
            }
            Log.LogInfo($"{Loaded.Count} plugins loaded");
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigDefinition : IEquatable<ConfigDefinition>
    {
        public string Section { get; }
        public string Key { get; }
        /// <summary>
        /// Section and key are not checked here. BepInEx throws on characters such as '=', newlines
        /// or square brackets that would break the file format.
        /// </summary>
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }
        public bool Equals(ConfigDefinition other) => other != null && Section == other.Section && Key == other.Key;
        public override bool Equals(object obj) => Equals(obj as ConfigDefinition);
        public override int GetHashCode() => (Section + "\u0001" + Key).GetHashCode();
        public override string ToString() => Section + "." + Key;
    }

    public class ConfigDescription
    {
        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        /// <summary>
        /// The tags are dropped here, whereas BepInEx keeps them in a Tags property.
        /// </summary>
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description; AcceptableValues = acceptableValues;
        }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public T MinValue { get; }
        public T MaxValue { get; }
        /// <summary>
        /// This stub does not check that MinValue lies below MaxValue, a rule BepInEx enforces by
        /// throwing.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }
        public override object Clamp(object value)
        {
            var v = (T)value;
            return v.CompareTo(MinValue) < 0 ? MinValue : v.CompareTo(MaxValue) > 0 ? MaxValue : v;
        }
        public override string ToDescriptionString() => $"# Acceptable value range: From {MinValue} to {MaxValue}";
    }

    public class AcceptableValueList<T> : AcceptableValueBase where T : IEquatable<T>
    {
        public T[] AcceptableValues { get; }
        public AcceptableValueList(params T[] acceptableValues) { AcceptableValues = acceptableValues; }
        public override object Clamp(object value) => AcceptableValues.Contains((T)value) ? value : AcceptableValues[0];
        public override string ToDescriptionString() => "# Acceptable values: " + string.Join(", ", AcceptableValues);
    }

    public struct KeyboardShortcut
    {
        private static readonly KeyCode[] ModifierKeys = { KeyCode.LeftControl, KeyCode.RightControl, KeyCode.LeftAlt, KeyCode.RightAlt, KeyCode.LeftShift, KeyCode.RightShift };
        private readonly KeyCode[] m_modifiers;
        public static readonly KeyboardShortcut Empty = new KeyboardShortcut(KeyCode.None);
        public KeyCode MainKey { get; }
        public IEnumerable<KeyCode> Modifiers => m_modifiers ?? new KeyCode[0];

        public KeyboardShortcut(KeyCode mainKey, params KeyCode[] modifiers) { MainKey = mainKey; m_modifiers = modifiers; }

        /// <summary>The main key went down this frame with exactly its modifiers held.</summary>
        public bool IsDown()
        {
            if (MainKey == KeyCode.None || !Input.GetKeyDown(MainKey)) return false;
            var mods = Modifiers.ToList();
            KeyCode main = MainKey;
            return ModifierKeys.All(k => mods.Contains(k) ? Input.GetKey(k) : !Input.GetKey(k) || k == main);
        }

        public override string ToString() => MainKey == KeyCode.None ? "Not set" : string.Join(" + ", new[] { MainKey }.Concat(Modifiers));
        public static KeyboardShortcut Deserialize(string str)
        {
            string[] parts = str.Split(new[] { '+', ',', ';', '|' }, StringSplitOptions.RemoveEmptyEntries).Select(p => p.Trim()).ToArray();
            if (parts.Length == 0 || parts[0] == "Not set") return Empty;
            // A name that is not a KeyCode makes Enum.Parse throw here. BepInEx catches that
            // error, logs it and returns Empty.
            var keys = parts.Select(p => (KeyCode)Enum.Parse(typeof(KeyCode), p)).ToArray();
            return new KeyboardShortcut(keys[0], keys.Skip(1).ToArray());
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public Type SettingType { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile file, ConfigDefinition def, Type type, object defaultValue, ConfigDescription desc)
        {
            ConfigFile = file; Definition = def; SettingType = type; DefaultValue = defaultValue; Description = desc;
        }

        public string GetSerializedValue() => Toml.Write(BoxedValue, SettingType);
        /// <summary>
        /// Bad text, such as "yes" for a bool, throws here, whereas BepInEx logs a warning and
        /// keeps the current value. Inside Reload the throw also stops the remaining lines from
        /// being read.
        /// </summary>
        public void SetSerializedValue(string value) => BoxedValue = Toml.Read(value, SettingType);

        protected object ClampValue(object value) => Description?.AcceptableValues != null ? Description.AcceptableValues.Clamp(value) : value;
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile file, ConfigDefinition def, T defaultValue, ConfigDescription desc) : base(file, def, typeof(T), defaultValue, desc)
        {
            m_value = (T)ClampValue(defaultValue);
        }

        public T Value
        {
            get => m_value;
            set
            {
                value = (T)ClampValue(value);
                if (Equals(m_value, value)) return;
                m_value = value;
                SettingChanged?.Invoke(this, EventArgs.Empty);
                ConfigFile.OnSettingChanged(this);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }
    }

    /// <summary>
    /// A text config file: "[Section]", "## description" lines and "Key = value". Read when
    /// created; values whose key nothing binds stay as orphaned entries and are written back.
    /// </summary>
    public class ConfigFile : IEnumerable<KeyValuePair<ConfigDefinition, ConfigEntryBase>>
    {
        private readonly Dictionary<ConfigDefinition, ConfigEntryBase> m_entries = new Dictionary<ConfigDefinition, ConfigEntryBase>();
        private readonly BepInPlugin m_owner;
        private Dictionary<ConfigDefinition, string> OrphanedEntries { get; } = new Dictionary<ConfigDefinition, string>();

        public string ConfigFilePath { get; }
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            m_owner = ownerMetadata;
            if (File.Exists(configPath)) Reload();
            else if (saveOnInit) Save();
        }

        public void Reload()
        {
            // OrphanedEntries is not emptied before reading, so a key deleted from the file keeps
            // its old value and the next Save writes it back. BepInEx clears the orphans at the
            // start of Reload.
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq < 0) continue;
                var def = new ConfigDefinition(section, line.Substring(0, eq).Trim());
                string value = line.Substring(eq + 1).Trim();
                if (m_entries.TryGetValue(def, out var entry)) entry.SetSerializedValue(value);
                else OrphanedEntries[def] = value;
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription = null)
        {
            var def = new ConfigDefinition(section, key);
            if (m_entries.TryGetValue(def, out var existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(this, def, defaultValue, configDescription);
            m_entries[def] = entry;
            if (OrphanedEntries.TryGetValue(def, out string stored))
            {
                OrphanedEntries.Remove(def);
                try { entry.SetSerializedValue(stored); } catch (Exception) { }
            }
            if (SaveOnConfigSet) Save();
            return entry;
        }

        public ConfigEntryBase this[ConfigDefinition key] => m_entries[key];
        public bool ContainsKey(ConfigDefinition key) => m_entries.ContainsKey(key);
        public ICollection<ConfigDefinition> Keys => m_entries.Keys.ToList();
        public IEnumerator<KeyValuePair<ConfigDefinition, ConfigEntryBase>> GetEnumerator() => m_entries.ToList().GetEnumerator();
        IEnumerator IEnumerable.GetEnumerator() => GetEnumerator();

        internal void OnSettingChanged(ConfigEntryBase entry)
        {
            if (SaveOnConfigSet) Save();
        }

        public void Save()
        {
            var sb = new StringBuilder();
            if (m_owner != null) sb.AppendLine($"## Settings file was created by plugin {m_owner.Name} v{m_owner.Version}").AppendLine($"## Plugin GUID: {m_owner.GUID}").AppendLine();
            var values = m_entries.Select(e => (def: e.Key, entry: e.Value, value: e.Value.GetSerializedValue()))
                .Concat(OrphanedEntries.Select(o => (def: o.Key, entry: (ConfigEntryBase)null, value: o.Value)));
            foreach (var group in values.GroupBy(v => v.def.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                sb.AppendLine("[" + group.Key + "]").AppendLine();
                foreach (var v in group.OrderBy(v => v.def.Key, StringComparer.Ordinal))
                {
                    if (v.entry != null)
                    {
                        string desc = v.entry.Description?.Description;
                        if (!string.IsNullOrEmpty(desc)) foreach (string l in desc.Split('\n')) sb.AppendLine("## " + l);
                        sb.AppendLine("# Setting type: " + v.entry.SettingType.Name);
                        sb.AppendLine("# Default value: " + Toml.Write(v.entry.DefaultValue, v.entry.SettingType));
                        if (v.entry.Description?.AcceptableValues != null) sb.AppendLine(v.entry.Description.AcceptableValues.ToDescriptionString());
                    }
                    sb.AppendLine(v.def.Key + " = " + v.value).AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, sb.ToString());
        }
    }

    /// <summary>Turns setting values into the file's text form and back.</summary>
    internal static class Toml
    {
        public static string Write(object value, Type type)
        {
            switch (value)
            {
                case null: return "";
                case bool b: return b ? "true" : "false";
                case float f: return f.ToString(CultureInfo.InvariantCulture);
                case double d: return d.ToString(CultureInfo.InvariantCulture);
                case int i: return i.ToString(CultureInfo.InvariantCulture);
                case string s: return s.Replace("\\", "\\\\").Replace("\n", "\\n").Replace("\r", "\\r");
                default: return value.ToString();
            }
        }

        public static object Read(string text, Type type)
        {
            text = text ?? "";
            if (type == typeof(string)) return text.Replace("\\n", "\n").Replace("\\r", "\r").Replace("\\\\", "\\");
            if (type == typeof(bool)) return bool.Parse(text);
            if (type == typeof(float)) return float.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(double)) return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            if (type == typeof(int)) return int.Parse(text, NumberStyles.Integer, CultureInfo.InvariantCulture);
            if (type.IsEnum) return Enum.Parse(type, text, true);
            if (type == typeof(KeyboardShortcut)) return KeyboardShortcut.Deserialize(text);
            // Only the types above convert here, while BepInEx's converter also handles types such
            // as long, Vector3 and Color. Bind swallows this exception, so a stored value of
            // another type is dropped and the default is kept.
            throw new NotSupportedException("No conversion for " + type);
        }
    }
}
