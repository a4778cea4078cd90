/*
 * Plain stand-in for the BepInEx plug-in loader, not BepInEx itself: the plug-in attributes, the
 * plug-in base class with its log source and settings file, the table of loaded plug-ins, and a
 * small settings file that binds, saves and reloads a plug-in's values. The loading itself is the
 * host's part, which the start plays.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { this.GUID = GUID; this.Name = Name; this.Version = Version; }

        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    /// <summary>Another plug-in that this one needs (hard) or uses when it is there (soft).</summary>
    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public enum DependencyFlags { HardDependency = 1, SoftDependency = 2 }

        public BepInDependency(string DependencyGUID, DependencyFlags Flags = DependencyFlags.HardDependency) { }
    }

    /// <summary>A loaded plug-in, as the host lists it.</summary>
    public class PluginInfo
    {
        public BepInPlugin Metadata;
    }

    /// <summary>
    /// Base of a plug-in: its log source is named after the plug-in, and its settings file lies at
    /// BepInEx/config/&lt;guid&gt;.cfg under the working directory.
    /// </summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var meta = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(meta.Name);
            Config = new ConfigFile(Path.Combine("BepInEx", "config", meta.GUID + ".cfg"), true);
        }

        protected ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>The loaded plug-ins by GUID, filled by the host's part.</summary>
        public static readonly Dictionary<string, PluginInfo> PluginInfos = new Dictionary<string, PluginInfo>();
    }
}

namespace BepInEx.Logging
{
    /// <summary>Writes one console line a message, with its level and the source's name.</summary>
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }

        public string SourceName { get; }

        public void LogInfo(object data) => Console.WriteLine($"[Info   :{SourceName}] {data}");
        public void LogWarning(object data) => Console.WriteLine($"[Warning:{SourceName}] {data}");
    }
}

namespace BepInEx.Configuration
{
    /// <summary>
    /// A settings file of [section] headers and "key = value" lines. Bound entries take their value
    /// from the file as it was read, else their default, and every bound entry is written back with
    /// its description.
    /// </summary>
    public class ConfigFile
    {
        readonly List<ConfigEntryBase> m_entries = new List<ConfigEntryBase>();
        /// <summary>The values found in the file at the last read, by section and key.</summary>
        Dictionary<(string, string), string> m_read;

        public ConfigFile(string configPath, bool saveOnInit)
        {
            ConfigFilePath = configPath;
            m_read = Read();
            if (saveOnInit && !File.Exists(configPath)) Save();
        }

        public string ConfigFilePath { get; }

        /// <summary>True: each change of a value is saved at once; false: values change in memory only.</summary>
        public bool SaveOnConfigSet { get; set; } = true;

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, ConfigDescription configDescription)
        {
            var entry = new ConfigEntry<T>(this, new ConfigDefinition(section, key), defaultValue, configDescription);
            m_entries.Add(entry);
            Load(entry);
            if (SaveOnConfigSet) Save();
            return entry;
        }

        /// <summary>Reads the file again into every bound entry; each value it changes raises SettingChanged.</summary>
        public void Reload()
        {
            m_read = Read();
            foreach (var e in m_entries) Load(e);
        }

        public void Save()
        {
            var text = new StringBuilder();
            foreach (var section in m_entries.GroupBy(e => e.Definition.Section))
            {
                text.Append('[').Append(section.Key).Append("]\n\n");
                foreach (var e in section)
                {
                    text.Append("## ").Append(e.Description.Description).Append('\n');
                    text.Append("# Default value: ").Append(ConfigEntryBase.Serialize(e.DefaultValue)).Append('\n');
                    if (e.Description.AcceptableValues != null) text.Append(e.Description.AcceptableValues.ToDescriptionString()).Append('\n');
                    text.Append(e.Definition.Key).Append(" = ").Append(e.GetSerializedValue()).Append("\n\n");
                }
            }
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(ConfigFilePath)));
            File.WriteAllText(ConfigFilePath, text.ToString());
        }

        void Load(ConfigEntryBase e)
        {
            if (m_read.TryGetValue((e.Definition.Section, e.Definition.Key), out var value)) e.SetSerializedValue(value);
        }

        Dictionary<(string, string), string> Read()
        {
            var values = new Dictionary<(string, string), string>();
            if (!File.Exists(ConfigFilePath)) return values;
            string section = "";
            foreach (var raw in File.ReadAllLines(ConfigFilePath))
            {
                var line = raw.Trim();
                int eq = line.IndexOf('=');
                if (line.StartsWith("[") && line.EndsWith("]")) section = line.Substring(1, line.Length - 2);
                else if (!line.StartsWith("#") && eq > 0) values[(section, line.Substring(0, eq).Trim())] = line.Substring(eq + 1).Trim();
            }
            return values;
        }
    }

    public class ConfigDefinition
    {
        public ConfigDefinition(string section, string key) { Section = section; Key = key; }

        public string Section { get; }
        public string Key { get; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, AcceptableValueBase acceptableValues = null)
        {
            Description = description;
            AcceptableValues = acceptableValues;
        }

        public string Description { get; }
        public AcceptableValueBase AcceptableValues { get; }
    }

    public abstract class AcceptableValueBase
    {
        public abstract object Clamp(object value);
        public abstract string ToDescriptionString();
    }

    /// <summary>Keeps a value within [MinValue, MaxValue].</summary>
    public class AcceptableValueRange<T> : AcceptableValueBase where T : IComparable
    {
        public AcceptableValueRange(T minValue, T maxValue) { MinValue = minValue; MaxValue = maxValue; }

        public T MinValue { get; }
        public T MaxValue { get; }

        public override object Clamp(object value) =>
            MinValue.CompareTo(value) > 0 ? MinValue : MaxValue.CompareTo(value) < 0 ? MaxValue : value;

        public override string ToDescriptionString() =>
            $"# Acceptable value range: From {ConfigEntryBase.Serialize(MinValue)} to {ConfigEntryBase.Serialize(MaxValue)}";
    }

    /// <summary>A bound setting; its text form is invariant-culture (bool, string, float).</summary>
    public abstract class ConfigEntryBase
    {
        protected ConfigEntryBase(ConfigFile configFile, ConfigDefinition definition, ConfigDescription description, object defaultValue)
        {
            ConfigFile = configFile;
            Definition = definition;
            Description = description;
            DefaultValue = defaultValue;
        }

        public ConfigFile ConfigFile { get; }
        public ConfigDefinition Definition { get; }
        public ConfigDescription Description { get; }
        public object DefaultValue { get; }
        public abstract object BoxedValue { get; set; }

        public string GetSerializedValue() => Serialize(BoxedValue);

        public void SetSerializedValue(string value) =>
            BoxedValue = Convert.ChangeType(value, DefaultValue.GetType(), CultureInfo.InvariantCulture);

        internal static string Serialize(object value) =>
            value is bool b ? (b ? "true" : "false") : Convert.ToString(value, CultureInfo.InvariantCulture);
    }

    public sealed class ConfigEntry<T> : ConfigEntryBase
    {
        T m_value;

        internal ConfigEntry(ConfigFile configFile, ConfigDefinition definition, T defaultValue, ConfigDescription description)
            : base(configFile, definition, description, defaultValue)
        {
            m_value = Clamp(defaultValue);
        }

        /// <summary>Raised by each set that changes the value, and by a reload that does.</summary>
        public event EventHandler SettingChanged;

        public T Value
        {
            get => m_value;
            set
            {
                value = Clamp(value);
                if (Equals(m_value, value)) return;
                m_value = value;
                if (ConfigFile.SaveOnConfigSet) ConfigFile.Save();
                SettingChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public override object BoxedValue { get => Value; set => Value = (T)value; }

        T Clamp(T value) => Description.AcceptableValues == null ? value : (T)Description.AcceptableValues.Clamp(value);
    }
}
