// Stand-in for the mod loader: the plugin base class and attribute, config files that outlast a restart, and a
// helper object that runs coroutines.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using BepInEx.Configuration;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
            this.Version = Version;
        }

        public string GUID { get; }

        public string Name { get; }

        public string Version { get; }
    }

    public static class Paths
    {
        /// <summary>
        /// The folder of the plugins' .cfg files; the host's part may point it elsewhere.
        /// </summary>
        public static string ConfigPath = Path.Combine(AppContext.BaseDirectory, "config");
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, (info?.GUID ?? GetType().FullName) + ".cfg"), true);
        }

        public ConfigFile Config { get; }
    }

    public class ThreadingHelper : MonoBehaviour
    {
        private static ThreadingHelper instance;

        public static ThreadingHelper Instance
        {
            get
            {
                if (!instance)
                {
                    GameObject go = new GameObject("BepInEx_ThreadingHelper");
                    DontDestroyOnLoad(go);
                    instance = go.AddComponent<ThreadingHelper>();
                }
                return instance;
            }
        }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), string> values = new Dictionary<(string, string), string>();

        /// <summary>
        /// In this stub saveOnInit is ignored, and nothing is written until a value is bound or
        /// set; BepInEx saves the file at once when it is true.
        /// </summary>
        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            if (!File.Exists(configPath))
                return;
            string section = "";
            foreach (string raw in File.ReadAllLines(configPath))
            {
                string line = raw.Trim();
                if (line.StartsWith("[") && line.EndsWith("]"))
                    section = line.Substring(1, line.Length - 2);
                else if (line.Contains('=') && !line.StartsWith("#"))
                    values[(section, line.Substring(0, line.IndexOf('=')).Trim())] = line.Substring(line.IndexOf('=') + 1).Trim();
            }
        }

        public string ConfigFilePath { get; }

        /// <summary>
        /// Each call makes a new entry and drops the description. BepInEx instead returns the entry
        /// already bound for that section and key, and writes descriptions into the file.
        /// </summary>
        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            T value = values.TryGetValue((section, key), out string text) ? (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture) : defaultValue;
            ConfigEntry<T> entry = new ConfigEntry<T>(this, section, key, value);
            Set(section, key, value);
            return entry;
        }

        internal void Set(string section, string key, object value)
        {
            values[(section, key)] = Convert.ToString(value, CultureInfo.InvariantCulture);
            Directory.CreateDirectory(Path.GetDirectoryName(ConfigFilePath));
            IEnumerable<string> lines = values.GroupBy(v => v.Key.Item1)
                .SelectMany(g => new[] { "[" + g.Key + "]" }.Concat(g.Select(v => v.Key.Item2 + " = " + v.Value)).Append(""));
            File.WriteAllLines(ConfigFilePath, lines);
        }
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigFile file;
        private readonly string section;
        private readonly string key;
        private T value;

        internal ConfigEntry(ConfigFile file, string section, string key, T value)
        {
            this.file = file;
            this.section = section;
            this.key = key;
            this.value = value;
        }

        public T Value
        {
            get => value;
            set
            {
                this.value = value;
                // Each set rewrites the whole file and raises no SettingChanged event, unlike
                // BepInEx's entry, which does.
                file.Set(section, key, value);
            }
        }
    }
}
