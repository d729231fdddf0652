// Stand-in for the mod loader's configuration (BepInEx.Configuration): a real config file. Bind
// writes it with its sections, descriptions and values and takes a value already in the file, or,
// when that value doesn't parse, logs a warning and keeps the default, which it writes back;
// Reload reads the values back and raises SettingChanged for each one that changed, or throws
// before any changes when a value doesn't parse.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null, params object[] tags)
        {
            Description = description;
            AcceptableValues = acceptableValues;
            Tags = tags;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
        public object[] Tags { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        /// <summary>
        /// This stub accepts any pair of limits, even a minimum above the maximum. BepInEx throws
        /// an ArgumentException when the minimum isn't lower than the maximum.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;
    }

    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(string section, string key, object defaultValue, ConfigDescription description)
        {
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string Section { get; }
        public string Key { get; }
        public object DefaultValue { get; }
        public ConfigDescription Description { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T m_value;

        public ConfigEntry(string section, string key, T defaultValue, ConfigDescription description)
            : base(section, key, defaultValue, description)
        {
            Value = defaultValue;
        }

        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                if (Description.AcceptableValues != null) value = (T)Description.AcceptableValues.Clamp(value);
                if (Equals(m_value, value)) return;
                m_value = value;
                // Setting a value here only raises the entry's own event and never writes the
                // file. In BepInEx the setter also raises the ConfigFile's SettingChanged event
                // and saves the file when SaveOnConfigSet is on.
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override Type SettingType => typeof(T);

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }

    public class ConfigFile
    {
        private static readonly Logging.ManualLogSource Log = Logging.Logger.CreateLogSource("BepInEx");
        private readonly string m_path;
        private readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        /// <summary>Values in the file that no entry was bound to yet; Save keeps them.</summary>
        private readonly Dictionary<(string, string), string> m_orphans;

        public ConfigFile(string configPath)
        {
            m_path = configPath;
            m_orphans = Read();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            // Binding a section and key that is already bound makes a second entry here. BepInEx
            // instead returns the entry already bound to that key.
            var entry = new ConfigEntry<T>(section, key, defaultValue, configDescription);
            if (m_orphans.TryGetValue((section, key), out string text) && m_orphans.Remove((section, key)))
            {
                try
                {
                    entry.BoxedValue = Parse(text, typeof(T));
                }
                catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
                {
                    Log.LogWarning($"[{section}] {key}: \"{text}\" could not be parsed, keeping the default {Format(defaultValue)}");
                }
            }
            m_entries.Add(entry);
            Save();
            return entry;
        }

        public void Save()
        {
            var file = new StringBuilder();
            foreach (string section in m_entries.Select(entry => entry.Section).Concat(m_orphans.Keys.Select(key => key.Item1)).Distinct())
            {
                file.AppendLine($"[{section}]").AppendLine();
                foreach (ConfigEntryBase entry in m_entries.Where(entry => entry.Section == section))
                {
                    foreach (string line in entry.Description.Description.Split('\n'))
                        file.AppendLine("## " + line);
                    file.AppendLine("# Default value: " + Format(entry.DefaultValue));
                    file.AppendLine($"{entry.Key} = {Format(entry.BoxedValue)}").AppendLine();
                }
                foreach (var orphan in m_orphans.Where(orphan => orphan.Key.Item1 == section))
                    file.AppendLine($"{orphan.Key.Item2} = {orphan.Value}").AppendLine();
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(m_path)));
            File.WriteAllText(m_path, file.ToString());
        }

        public void Reload()
        {
            Dictionary<(string, string), string> values = Read();
            // A value that doesn't parse throws here before any entry is set. BepInEx's Reload
            // logs a warning for that entry and still sets the others.
            var parsed = m_entries.Where(entry => values.ContainsKey((entry.Section, entry.Key)))
                .Select(entry => (entry, value: Parse(values[(entry.Section, entry.Key)], entry.SettingType)))
                .ToList();
            foreach (var (entry, value) in parsed)
                entry.BoxedValue = value;
        }

        private Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(m_path)) return values;
            string section = "";
            foreach (string line in File.ReadAllLines(m_path).Select(line => line.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && equals > 0)
                    values[(section, line.Substring(0, equals).Trim())] = line.Substring(equals + 1).Trim();
            }
            return values;
        }

        private static object Parse(string text, Type type) =>
            type.IsEnum ? Enum.Parse(type, text) : Convert.ChangeType(text, type, CultureInfo.InvariantCulture);

        private static string Format(object value) => Convert.ToString(value, CultureInfo.InvariantCulture);
    }
}
