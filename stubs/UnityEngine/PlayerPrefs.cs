// Stand-in for Unity's PlayerPrefs: kept in a file in Application.persistentDataPath (written on Save and at quit).
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public sealed class PlayerPrefs
    {
        const string FileName = "playerprefs.json";
        // Each value is stored with its kind: "i:" int, "f:" float, "s:" string.
        static Dictionary<string, string> s_values;
        static string s_file;
        static bool s_dirty, s_hooked;

        /// <summary>
        /// Any thread reaches this shared dictionary here, whereas Unity throws when PlayerPrefs is
        /// called off the main thread.
        /// </summary>
        static Dictionary<string, string> Values
        {
            get
            {
                if (s_values != null) return s_values;
                if (!s_hooked) { s_hooked = true; AppDomain.CurrentDomain.ProcessExit += (o, e) => Save(); }
                s_file = Path.Combine(Application.persistentDataPath, FileName);
                s_values = new Dictionary<string, string>();
                if (File.Exists(s_file))
                {
                    try { s_values = JsonSerializer.Deserialize<Dictionary<string, string>>(File.ReadAllText(s_file)) ?? s_values; }
                    catch (Exception e) { Debug.LogError("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                }
                return s_values;
            }
        }

        static void Set(string key, string value) { Values[key] = value; s_dirty = true; }
        static string Get(string key, char kind)
        {
            string v;
            return Values.TryGetValue(key, out v) && v.Length >= 2 && v[0] == kind ? v.Substring(2) : null;
        }

        public static void SetInt(string key, int value) { Set(key, "i:" + value.ToString(CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "f:" + value.ToString("R", CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "s:" + (value ?? "")); }

        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue)
        {
            string v = Get(key, 'i');
            return v == null ? defaultValue : int.Parse(v, CultureInfo.InvariantCulture);
        }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue)
        {
            string v = Get(key, 'f');
            return v == null ? defaultValue : float.Parse(v, CultureInfo.InvariantCulture);
        }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, 's') ?? defaultValue; }

        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Values.Remove(key)) s_dirty = true; }
        public static void DeleteAll() { Values.Clear(); s_dirty = true; }

        public static void Save()
        {
            if (s_values == null || !s_dirty) return;
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_file));
                File.WriteAllText(s_file, JsonSerializer.Serialize(s_values));
                s_dirty = false;
            }
            catch (Exception e) { Debug.LogError("PlayerPrefs could not be saved: " + e.Message); }
        }

        // Host.Reset: what was set is saved, then read again (from the current GAME_DATA_DIR) at next use.
        internal static void Reload()
        {
            Save();
            s_values = null;
            s_dirty = false;
        }
    }
}
