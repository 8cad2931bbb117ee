// Stand-in for BepInEx configuration: a plain text settings file ("[Section]", "## description", "Key = Value") that a user can edit.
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
        private readonly Dictionary<(string Section, string Key), ConfigEntryBase> entries = new Dictionary<(string, string), ConfigEntryBase>();
        private readonly Dictionary<(string Section, string Key), string> fileValues = new Dictionary<(string, string), string>();

        public string ConfigFilePath { get; }

        public ConfigFile(string configPath)
        {
            ConfigFilePath = configPath;
            if (File.Exists(configPath))
            {
                string section = "";
                foreach (string rawLine in File.ReadAllLines(configPath))
                {
                    string line = rawLine.Trim();
                    if (line.StartsWith("#") || line.Length == 0)
                    {
                        continue;
                    }
                    if (line.StartsWith("[") && line.EndsWith("]"))
                    {
                        section = line.Substring(1, line.Length - 2).Trim();
                        continue;
                    }
                    int split = line.IndexOf('=');
                    if (split > 0)
                    {
                        fileValues[(section, line.Substring(0, split).Trim())] = line.Substring(split + 1).Trim();
                    }
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (entries.TryGetValue((section, key), out ConfigEntryBase existing))
            {
                return (ConfigEntry<T>)existing;
            }
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, defaultValue, description);
            if (fileValues.TryGetValue((section, key), out string text))
            {
                try
                {
                    entry.SetFromFile((T)ConfigEntryBase.Parse(text, typeof(T)));
                }
                catch (Exception e) when (e is FormatException || e is OverflowException || e is ArgumentException)
                {
                    BepInEx.Logging.Logger.CreateLogSource("BepInEx").LogWarning(ConfigFilePath + ": " + key + " = " + text + " is not a " + typeof(T).Name + "; the default is kept");
                }
            }
            entries[(section, key)] = entry;
            Save();
            return entry;
        }

        public void Save()
        {
            Dictionary<(string Section, string Key), string> lines = new Dictionary<(string, string), string>(fileValues);
            foreach (ConfigEntryBase entry in entries.Values)
            {
                lines.Remove((entry.Section, entry.Key));
            }
            StringBuilder text = new StringBuilder();
            foreach (string section in entries.Keys.Select(k => k.Section).Concat(lines.Keys.Select(k => k.Section)).Distinct().OrderBy(s => s, StringComparer.Ordinal))
            {
                text.Append('[').Append(section).Append("]\n\n");
                foreach (ConfigEntryBase entry in entries.Values.Where(e => e.Section == section).OrderBy(e => e.Key, StringComparer.Ordinal))
                {
                    foreach (string descriptionLine in (entry.Description ?? "").Split('\n'))
                    {
                        text.Append("## ").Append(descriptionLine.TrimEnd('\r')).Append('\n');
                    }
                    // Unlike BepInEx, which also writes a "# Setting type:" line under the
                    // description, only the default value follows here.
                    text.Append("# Default value: ").Append(ConfigEntryBase.Format(entry.DefaultValue)).Append('\n');
                    text.Append(entry.Key).Append(" = ").Append(ConfigEntryBase.Format(entry.BoxedValue)).Append("\n\n");
                }
                foreach (KeyValuePair<(string Section, string Key), string> orphan in lines.Where(l => l.Key.Section == section))
                {
                    text.Append(orphan.Key.Key).Append(" = ").Append(orphan.Value).Append("\n\n");
                }
            }
            string folder = Path.GetDirectoryName(ConfigFilePath);
            if (!string.IsNullOrEmpty(folder))
            {
                Directory.CreateDirectory(folder);
            }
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

        public abstract object BoxedValue { get; }

        protected ConfigEntryBase(ConfigFile configFile, string section, string key, object defaultValue, string description)
        {
            ConfigFile = configFile;
            Section = section;
            Key = key;
            DefaultValue = defaultValue;
            Description = description;
        }

        internal static object Parse(string text, Type type)
        {
            if (type.IsEnum)
            {
                return Enum.Parse(type, text, true);
            }
            if (type == typeof(bool))
            {
                return bool.Parse(text);
            }
            return Convert.ChangeType(text, type, CultureInfo.InvariantCulture);
        }

        internal static string Format(object value)
        {
            if (value is bool flag)
            {
                return flag ? "true" : "false";
            }
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        private T value;

        internal ConfigEntry(ConfigFile configFile, string section, string key, T defaultValue, string description) : base(configFile, section, key, defaultValue, description)
        {
            value = defaultValue;
        }

        public override object BoxedValue => value;

        public T Value
        {
            get => value;
            // Every set saves the file, even when the value is unchanged, and raises no
            // SettingChanged event; BepInEx skips an equal value and raises SettingChanged before
            // saving.
            set
            {
                this.value = value;
                ConfigFile.Save();
            }
        }

        internal void SetFromFile(T fileValue)
        {
            value = fileValue;
        }
    }
}
