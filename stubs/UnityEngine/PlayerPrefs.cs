// Stand-in for the Unity engine's PlayerPrefs (no registry serves Unity): strings, ints and floats
// by key; Save writes them to PlayerPrefs.json in the working folder, and the first use reads it back.
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        private const string FileName = "PlayerPrefs.json";
        private static Dictionary<string, string> prefs;

        // Each value is kept with its type's letter, so a key read as another type gives the default.
        private static Dictionary<string, string> Prefs => prefs ??= File.Exists(FileName)
            ? JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(FileName))
            : new Dictionary<string, string>();

        private static string Get(string key, char type) =>
            Prefs.TryGetValue(key, out string value) && value[0] == type ? value.Substring(2) : null;

        public static void SetString(string key, string value) => Prefs[key] = "s:" + value;
        public static string GetString(string key, string defaultValue = "") => Get(key, 's') ?? defaultValue;
        public static void SetInt(string key, int value) => Prefs[key] = "i:" + value.ToString(CultureInfo.InvariantCulture);
        public static int GetInt(string key, int defaultValue = 0) =>
            Get(key, 'i') is string value ? int.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        public static void SetFloat(string key, float value) => Prefs[key] = "f:" + value.ToString("R", CultureInfo.InvariantCulture);
        public static float GetFloat(string key, float defaultValue = 0f) =>
            Get(key, 'f') is string value ? float.Parse(value, CultureInfo.InvariantCulture) : defaultValue;
        public static bool HasKey(string key) => Prefs.ContainsKey(key);
        public static void DeleteAll() => Prefs.Clear();
        public static void Save() => File.WriteAllText(FileName, JsonSerializer.Serialize(Prefs));
    }
}
