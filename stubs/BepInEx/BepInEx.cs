// Stand-in for the BepInEx 5 loader's assembly: the plugin attribute and base class, the config
// file with its entries and ranges, the log source, and HarmonyX's UnpatchSelf. Only what
// ItemDockFix calls; the example host plays the loader's part.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using BepInEx.Configuration;
using BepInEx.Logging;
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

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info.Name);
            // The loader's layout: BepInEx/config/<GUID>.cfg under the game's folder.
            Config = new ConfigFile(Path.Combine(Path.Combine("BepInEx", "config"), info.GUID + ".cfg"));
        }

        protected ManualLogSource Logger { get; }

        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        // "Section.Key" to the raw text read from the file.
        private readonly Dictionary<string, string> values = new Dictionary<string, string>();

        public ConfigFile(string path)
        {
            if (!File.Exists(path))
            {
                return;
            }
            string section = "";
            foreach (string raw in File.ReadAllLines(path))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                {
                    continue;
                }
                if (line.StartsWith("[") && line.EndsWith("]"))
                {
                    section = line.Substring(1, line.Length - 2).Trim();
                    continue;
                }
                int eq = line.IndexOf('=');
                if (eq > 0)
                {
                    values[section + "." + line.Substring(0, eq).Trim()] = line.Substring(eq + 1).Trim();
                }
            }
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(defaultValue, configDescription);
            if (values.TryGetValue(section + "." + key, out string text))
            {
                try
                {
                    entry.Value = (T)Convert.ChangeType(text, typeof(T), CultureInfo.InvariantCulture);
                }
                catch (FormatException)
                {
                    // As the loader does with an unreadable value: the default stays.
                }
            }
            return entry;
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public class ConfigEntry<T>
    {
        private readonly ConfigDescription description;
        private T value;

        internal ConfigEntry(T defaultValue, ConfigDescription description)
        {
            this.description = description;
            Value = defaultValue;
        }

        // A value outside the entry's acceptable range is clamped into it.
        public T Value
        {
            get { return value; }
            set
            {
                this.value = description.AcceptableValues != null
                    ? (T)description.AcceptableValues.Clamp(value)
                    : value;
            }
        }
    }

    public class ConfigDescription
    {
        // The loader writes the description into the config file; this stand-in writes no file.
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            AcceptableValues = acceptableValues;
        }

        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
    }

    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue)
        {
            MinValue = minValue;
            MaxValue = maxValue;
        }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value)
        {
            if (MinValue.CompareTo(value) > 0)
            {
                return MinValue;
            }
            return MaxValue.CompareTo(value) < 0 ? MaxValue : value;
        }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName)
        {
            SourceName = sourceName;
        }

        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);

        // The loader's console format: level, source, message.
        private void Write(string level, object data) =>
            Console.WriteLine("[{0,-7}:{1,10}] {2}", level, SourceName, data);
    }
}

namespace HarmonyLib
{
    // HarmonyX, which BepInEx ships, has Harmony.UnpatchSelf; the served Lib.Harmony does not.
    public static class HarmonyXExtensions
    {
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
