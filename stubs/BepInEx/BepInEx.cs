// Stand-in for the BepInEx plugin loader (BepInEx, BepInEx.Configuration): plugin attributes, paths and a
// config file of [Section] and "Key = Value" lines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        /// <summary>
        /// Only the GUID is kept; Name and Version are dropped, whereas BepInEx exposes all three
        /// as properties of the attribute.
        /// </summary>
        public BepInPlugin(string GUID, string Name, string Version) => this.GUID = GUID;

        public string GUID { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        /// <summary>
        /// The dependency GUID is ignored here, whereas BepInEx records it and uses it to order
        /// plugin loading and check that the dependency is present.
        /// </summary>
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = GetType().GetCustomAttribute<BepInPlugin>();
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, info.GUID + ".cfg"));
        }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly string _path;
        private readonly Dictionary<string, string> _saved = new Dictionary<string, string>();
        private readonly List<ConfigEntryBase> _entries = new List<ConfigEntryBase>();

        public ConfigFile(string path)
        {
            _path = path;
            if (!File.Exists(path)) return;
            string section = "";
            foreach (var line in File.ReadAllLines(path).Select(l => l.Trim()))
            {
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && line.Contains("="))
                    _saved[section + "." + line.Substring(0, line.IndexOf('=')).Trim()] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        /// <summary>An entry whose value is read from the file, or the default; the file is written with every entry.</summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            var entry = new ConfigEntry<T> { Section = section, Key = key, Description = description, Value = defaultValue };
            if (_saved.TryGetValue(section + "." + key, out var text))
            {
                try
                {
                    entry.Value = typeof(T).IsEnum ? (T)Enum.Parse(typeof(T), text, true)
                        : (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (Exception)
                {
                    System.Console.WriteLine($"[Warning: BepInEx] {section}.{key} = {text} is not a {typeof(T).Name}, using {defaultValue}");
                }
            }
            _entries.Add(entry);
            Save();
            return entry;
        }

        private void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(_path));
            var lines = _entries.GroupBy(e => e.Section).SelectMany(g => new[] { "", "[" + g.Key + "]" }
                .Concat(g.SelectMany(e => new[] { "", "## " + e.Description, e.Key + " = " + e.Text })));
            File.WriteAllLines(_path, lines.Skip(1));
        }
    }

    public abstract class ConfigEntryBase
    {
        public string Section { get; internal set; }
        public string Key { get; internal set; }
        public string Description { get; internal set; }
        internal abstract string Text { get; }
    }

    public class ConfigEntry<T> : ConfigEntryBase
    {
        /// <summary>
        /// Setting Value here only stores it, with no SettingChanged event and no file save, unlike
        /// BepInEx's ConfigEntry, whose setter raises the event and saves.
        /// </summary>
        public T Value { get; set; }
        internal override string Text => Convert.ToString(Value, CultureInfo.InvariantCulture);
    }
}
