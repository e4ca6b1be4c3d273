// Stand-in for the BepInEx plug-in loader's API (BaseUnityPlugin, BepInPlugin, ConfigFile,
// ConfigEntry, ManualLogSource). The loader itself is not rebuilt: a host creates the plug-in's
// game object and the engine stand-in sends it Awake and Update. Settings live in memory,
// one entry per section and key; the log goes to the console.
using System;
using System.Collections.Generic;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public sealed class BepInPlugin : Attribute
    {
        public BepInPlugin(string guid, string name, string version) { GUID = guid; Name = name; Version = version; }
        public string GUID { get; }
        public string Name { get; }
        public string Version { get; }
    }

    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            var info = (BepInPlugin)Attribute.GetCustomAttribute(GetType(), typeof(BepInPlugin));
            Logger = new ManualLogSource(info?.Name ?? GetType().Name);
            Config = new ConfigFile();
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> m_entries = new Dictionary<(string, string), object>();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description)
        {
            if (m_entries.TryGetValue((section, key), out object existing)) return (ConfigEntry<T>)existing;
            var entry = new ConfigEntry<T>(defaultValue, description);
            m_entries[(section, key)] = entry;
            return entry;
        }
    }

    public class ConfigEntry<T>
    {
        internal ConfigEntry(T defaultValue, string description)
        {
            DefaultValue = defaultValue;
            Value = defaultValue;
            Description = description;
        }

        public T DefaultValue { get; }
        public string Description { get; }
        public T Value { get; set; }
    }
}

namespace BepInEx.Logging
{
    public class ManualLogSource
    {
        public ManualLogSource(string sourceName) { SourceName = sourceName; }
        public string SourceName { get; }

        public void LogInfo(object data) => Write("Info", data);
        public void LogWarning(object data) => Write("Warning", data);
        public void LogError(object data) => Write("Error", data);
        private void Write(string level, object data) => Console.WriteLine($"[{level,-7}:{SourceName}] {data}");
    }
}
