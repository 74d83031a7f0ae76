// Stand-in for Unity's PlayerPrefs: keys kept in <project>/Library/PlayerPrefs.json, written on every change.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        internal sealed class Store
        {
            public Dictionary<string, object> Values = new Dictionary<string, object>();
            [JsonIgnore] public string Path;

            internal static Store Open(string file)
            {
                var s = File.Exists(file) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(file)) ?? new Store() : new Store();
                s.Path = file;
                return s;
            }

            internal T Get<T>(string key, T defaultValue) => Values.TryGetValue(key, out var v) && v != null ? (T)System.Convert.ChangeType(v, typeof(T)) : defaultValue;

            internal void Set(string key, object value)
            {
                Values[key] = value;
                // Unity writes prefs to disk only on PlayerPrefs.Save or at quit. This stub
                // rewrites the whole file on each Set, so values already set survive a crash, but
                // every call costs a file write.
                Save();
            }

            internal void Save()
            {
                Directory.CreateDirectory(System.IO.Path.GetDirectoryName(Path));
                File.WriteAllText(Path, JsonConvert.SerializeObject(this));
            }
        }

        static Store s_store;

        static Store Prefs
        {
            get
            {
                var file = System.IO.Path.Combine(Directory.GetCurrentDirectory(), "Library", "PlayerPrefs.json");
                if (s_store == null || s_store.Path != file) s_store = Store.Open(file);
                return s_store;
            }
        }

        public static int GetInt(string key, int defaultValue = 0) => Prefs.Get(key, defaultValue);
        public static float GetFloat(string key, float defaultValue = 0f) => Prefs.Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Prefs.Get(key, defaultValue);
        public static void SetInt(string key, int value) => Prefs.Set(key, value);
        public static void SetFloat(string key, float value) => Prefs.Set(key, value);
        public static void SetString(string key, string value) => Prefs.Set(key, value);
        public static bool HasKey(string key) => Prefs.Values.ContainsKey(key);

        public static void DeleteKey(string key)
        {
            Prefs.Values.Remove(key);
            Prefs.Save();
        }

        public static void DeleteAll()
        {
            Prefs.Values.Clear();
            Prefs.Save();
        }

        public static void Save() => Prefs.Save();
    }
}
