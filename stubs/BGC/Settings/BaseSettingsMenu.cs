// Replacement for the BGC library's settings store: settings kept in Settings.json under the data path.
using System.Collections.Generic;
using System.IO;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

namespace BGC.Settings
{
    public static class BaseSettingsMenu
    {
        /// <summary>Settings the file does not name take these values; a new file is written with them.</summary>
        private static readonly Dictionary<string, JsonValue> defaults = new Dictionary<string, JsonValue>
        {
            ["AppServerURL"] = "http://localhost:8701",
            ["ModuleServerURL"] = "http://localhost:8702",
            ["SoundLevelMeterURL"] = "http://localhost:8703",
            ["SLMLogging"] = false,
            ["SafetyLimit"] = true,
            ["ClippingResponse"] = 0,
            ["Protocol"] = "Default",
            ["OutputVolumeLow"] = false
        };

        private static string loadedPath;
        private static JsonObject settings;

        private static string SettingsPath => Path.Combine(Application.persistentDataPath, "Settings.json");

        public static bool GetSettingBool(string key) => GetSetting(key).AsBoolean;

        public static int GetSettingInt(string key) => GetSetting(key).AsInteger;

        public static string GetSettingString(string key) => GetSetting(key).AsString;

        private static JsonValue GetSetting(string key)
        {
            // Read again whenever the data path changes
            if (settings == null || loadedPath != SettingsPath)
            {
                loadedPath = SettingsPath;
                if (File.Exists(loadedPath))
                {
                    settings = JsonReader.ParseFile(loadedPath).AsJsonObject;
                }
                else
                {
                    settings = new JsonObject();
                    foreach (var pair in defaults)
                    {
                        settings.Add(pair.Key, pair.Value);
                    }
                    Directory.CreateDirectory(Path.GetDirectoryName(loadedPath));
                    File.WriteAllText(loadedPath, settings.ToString(true));
                }
            }

            if (settings.ContainsKey(key))
            {
                return settings[key];
            }
            return defaults.TryGetValue(key, out JsonValue value) ? value : JsonValue.Null;
        }
    }
}
