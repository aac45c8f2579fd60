// Stand-in for the BepInEx plug-in loader, a working replacement for what a plug-in uses: its
// attribute, its logger, and its config file kept as plain text in BepInEx/config/<guid>.cfg.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// The version is ignored here and the attribute has no Version property, unlike BepInEx,
        /// whose attribute keeps it.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(info.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        private readonly string _sourceName;

        public ManualLogSource(string sourceName) => _sourceName = sourceName;

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{_sourceName}] {data}");

        public void LogWarning(object data) => Console.WriteLine($"[Warning:{_sourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    public class ConfigEntry<T>
    {
        public ConfigEntry(T value) => Value = value;

        /// <summary>
        /// Setting Value here raises no event and writes nothing, unlike BepInEx, which raises
        /// SettingChanged and by default saves the file.
        /// </summary>
        public T Value { get; set; }
    }

    /// <summary>
    /// "[Section]" headers, "## description" lines and "Key = value" lines. A value read from the
    /// file wins over the default given to Bind; every Bind writes the file again, keeping the
    /// entries read from it that nothing has bound yet.
    /// </summary>
    public class ConfigFile
    {
        private readonly string _path;
        private readonly List<(string Section, string Key)> _order = new();
        private readonly Dictionary<(string, string), string> _values = new();
        private readonly Dictionary<(string, string), string> _descriptions = new();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                int equals = line.IndexOf('=');
                if (line.StartsWith('[') && line.EndsWith(']'))
                {
                    section = line[1..^1];
                }
                else if (!line.StartsWith('#') && equals > 0)
                {
                    Set((section, line[..equals].Trim()), line[(equals + 1)..].Trim());
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var id = (section, key);
            if (!_values.TryGetValue(id, out string? text))
            {
                Set(id, text = Convert.ToString(defaultValue, CultureInfo.InvariantCulture)!);
            }
            _descriptions[id] = description;
            Save();
            // Each Bind returns a new entry, so two binds of one key don't share a value, unlike
            // BepInEx, which returns the entry already bound.
            return new ConfigEntry<T>((T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture));
        }

        private void Set((string, string) id, string value)
        {
            if (!_values.ContainsKey(id))
            {
                _order.Add(id);
            }
            _values[id] = value;
        }

        private void Save()
        {
            var text = new StringBuilder();
            foreach (string section in _order.Select(id => id.Section).Distinct())
            {
                text.AppendLine($"[{section}]").AppendLine();
                foreach (var id in _order.Where(id => id.Section == section))
                {
                    if (_descriptions.TryGetValue(id, out string? description))
                    {
                        text.AppendLine("## " + description);
                    }
                    text.AppendLine($"{id.Key} = {_values[id]}").AppendLine();
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(_path)!);
            File.WriteAllText(_path, text.ToString());
        }
    }
}
