// Stand-in for the host BepInEx: the plug-in's base class, settings in memory, and HarmonyX's PatchAll(Type).
using System;
using System.Collections.Generic;

namespace BepInEx
{
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version) { }
    }

    public class BaseUnityPlugin : UnityEngine.MonoBehaviour
    {
        public Configuration.ConfigFile Config { get; } = new();
    }
}

namespace BepInEx.Configuration
{
    public class ConfigFile
    {
        private readonly Dictionary<(string, string), object> entries = new();

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue,
            ConfigDescription configDescription = null)
        {
            entries.TryAdd((section, key), new ConfigEntry<T> { Value = defaultValue });
            return (ConfigEntry<T>)entries[(section, key)];
        }

        public ConfigEntry<T> Bind<T>(string section, string key, T defaultValue, string description) =>
            Bind(section, key, defaultValue, new ConfigDescription(description));
    }

    public class ConfigEntry<T>
    {
        public T Value { get; set; }
    }

    public class ConfigDescription
    {
        public ConfigDescription(string description, object acceptableValues = null) { }
    }

    public class AcceptableValueRange<T>
    {
        /// <summary>
        /// Ignores its bounds, so no setting here is clamped, unlike BepInEx, where values bound
        /// with a range are kept within it.
        /// </summary>
        public AcceptableValueRange(T minValue, T maxValue) { }
    }
}

namespace HarmonyLib
{
    public static class HarmonyX
    {
        public static void PatchAll(this Harmony harmony, Type type) => harmony.CreateClassProcessor(type).Patch();
    }
}
