// Stand-in for BepInEx's configuration (BepInEx.Configuration): entries kept in a plain .cfg file,
// read back when the file is opened and written on every bind and change.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        public string ConfigFilePath { get; }

        private readonly BepInPlugin _owner;
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();
        // Values read from the file, by section and key; kept so that entries not bound yet stay in the file.
        private readonly Dictionary<(string Section, string Key), string> _stored = new Dictionary<(string, string), string>();

        public ConfigFile(string configPath, bool saveOnInit, BepInPlugin ownerMetadata = null)
        {
            ConfigFilePath = configPath;
            _owner = ownerMetadata;
            if (File.Exists(configPath)) Load();
            // Saves even when the file was just read. BepInEx saves on init only when no file
            // exists yet, so here an existing file is rewritten in this stub's layout as soon as
            // it is opened.
            if (saveOnInit) Save();
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = _entries.OfType<ConfigEntry<T>>().FirstOrDefault(e => e.Section == section && e.Key == key);
            if (entry != null) return entry;
            entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (_stored.TryGetValue((section, key), out string text)) entry.SetSerializedValue(text);
            _entries.Add(entry);
            Save();
            return entry;
        }

        /// <summary>Reads the file's "[Section]" headers and "Key = value" lines; comments are skipped.</summary>
        private void Load()
        {
            string section = "";
            foreach (string raw in File.ReadAllLines(ConfigFilePath))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#")) continue;
                if (line.StartsWith("[") && line.EndsWith("]")) { section = line.Substring(1, line.Length - 2); continue; }
                int eq = line.IndexOf('=');
                if (eq <= 0) continue;
                _stored[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
        }

        public void Save()
        {
            foreach (var entry in _entries) _stored[(entry.Section, entry.Key)] = entry.GetSerializedValue();
            var text = new StringBuilder();
            if (_owner != null)
                text.Append($"## Settings file was created by plugin {_owner.Name} v{_owner.Version}\n## Plugin GUID: {_owner.GUID}\n\n");
            foreach (var section in _stored.Keys.GroupBy(k => k.Section).OrderBy(g => g.Key, StringComparer.Ordinal))
            {
                text.Append($"[{section.Key}]\n\n");
                foreach (var id in section.OrderBy(k => k.Key, StringComparer.Ordinal))
                {
                    var entry = _entries.FirstOrDefault(e => e.Section == id.Section && e.Key == id.Key);
                    if (entry != null)
                        text.Append($"## {entry.Description?.Replace("\n", "\n## ")}\n# Setting type: {entry.SettingType.Name}\n# Default value: {ConfigEntryBase.Write(entry.DefaultValue)}\n");
                    text.Append($"{id.Key} = {_stored[id]}\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }
    }

    public abstract class ConfigEntryBase
    {
        public ConfigFile ConfigFile { get; }
        public string Section { get; }
        public string Key { get; }
        public string Description { get; }
        public object DefaultValue { get; }
        public abstract Type SettingType { get; }
        public abstract object BoxedValue { get; set; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        public string GetSerializedValue() => Write(BoxedValue);

        /// <summary>Takes a value as written in the file; text that does not parse leaves the value as it is.</summary>
        public void SetSerializedValue(string text)
        {
            try
            {
                BoxedValue = SettingType == typeof(string) ? text
                    : SettingType.IsEnum ? Enum.Parse(SettingType, text, true)
                    : Convert.ChangeType(text, SettingType, CultureInfo.InvariantCulture);
            }
            catch (Exception e) when (e is FormatException || e is ArgumentException || e is OverflowException)
            {
                System.Console.WriteLine($"[Warning:BepInEx] Config value of {Section}.{Key} could not be read: {text}");
            }
        }

        internal static string Write(object value) => value switch
        {
            bool b => b ? "true" : "false",
            IFormattable f => f.ToString(null, CultureInfo.InvariantCulture),
            _ => value?.ToString() ?? ""
        };
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T _value;

        /// <summary>Raised after Value changes; the file is saved first.</summary>
        public event EventHandler SettingChanged;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description)
            : base(configFile, section, key, defaultValue, description) => _value = defaultValue;

        public override Type SettingType => typeof(T);

        public T Value
        {
            get => _value;
            set
            {
                if (EqualityComparer<T>.Default.Equals(_value, value)) return;
                _value = value;
                ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue
        {
            get => Value;
            set => Value = (T)value;
        }
    }
}
