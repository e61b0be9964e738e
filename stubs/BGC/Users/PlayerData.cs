// Replacement for the BGC library's PlayerData: global and per-user data kept as JSON under the data path.
using System.Collections.Generic;
using System.IO;
using System.Linq;
using LightJson;
using LightJson.Serialization;
using UnityEngine;

namespace BGC.Users
{
    /// <summary>One user's stored values named in a GetMigrationData request.</summary>
    public class MigrationData
    {
        public string UserName;
        public JsonObject Values;
    }

    /// <summary>Named values stored in one JSON file.</summary>
    public class DataStore
    {
        private readonly string path;
        private readonly JsonObject data;

        public DataStore(string path)
        {
            this.path = path;
            data = File.Exists(path) ? JsonReader.ParseFile(path).AsJsonObject : new JsonObject();
        }

        /// <summary>Tasks refuse to run while the app is locked.</summary>
        public bool IsLocked => data["IsLocked"].AsBoolean;

        public JsonValue this[string key] => data[key];

        public int GetInt(string key, int defaultValue = 0) => data.ContainsKey(key) ? data[key].AsInteger : defaultValue;

        /// <summary>Stored to the file at once.</summary>
        public void SetInt(string key, int value)
        {
            data[key] = value;
            Save();
        }

        public void Save()
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, data.ToString(true));
        }
    }

    public static class PlayerData
    {
        private static string loadedRoot;
        private static DataStore globalData;
        private static DataStore userData;

        private static string UsersDirectory => Path.Combine(Application.persistentDataPath, "Users");

        /// <summary>The folder holding a user's data file and logs.</summary>
        public static string UserDirectory(string user) => Path.Combine(UsersDirectory, user);

        /// <summary>The current user; data and logs are kept per user.</summary>
        public static string UserName => "Default";

        public static DataStore GlobalData
        {
            get
            {
                // Read again whenever the data path changes
                if (globalData == null || loadedRoot != Application.persistentDataPath)
                {
                    loadedRoot = Application.persistentDataPath;
                    globalData = new DataStore(Path.Combine(loadedRoot, "GlobalData.json"));
                    userData = null;
                }
                return globalData;
            }
        }

        public static DataStore UserData
        {
            get
            {
                if (userData == null || loadedRoot != Application.persistentDataPath)
                {
                    _ = GlobalData;
                    userData = new DataStore(UserDataPath(UserName));
                }
                return userData;
            }
        }

        private static string UserDataPath(string user) => Path.Combine(UserDirectory(user), "UserData.json");

        public static void Save()
        {
            GlobalData.Save();
            UserData.Save();
        }

        /// <summary>
        /// For every user (each folder under Users/), the values stored under keys.
        /// </summary>
        public static List<MigrationData> GetMigrationData(params string[] keys)
        {
            IEnumerable<string> users = Directory.Exists(UsersDirectory) ?
                Directory.GetDirectories(UsersDirectory).Select(Path.GetFileName) : Enumerable.Empty<string>();

            List<MigrationData> migrationData = new List<MigrationData>();
            foreach (string user in users)
            {
                DataStore store = user == UserName ? UserData : new DataStore(UserDataPath(user));
                JsonObject values = new JsonObject();
                foreach (string key in keys)
                {
                    values[key] = store[key];
                }
                migrationData.Add(new MigrationData { UserName = user, Values = values });
            }
            return migrationData;
        }
    }
}
