// Engine stand-in: UnityEngine.PlayerPrefs, kept in a file under a folder that the
// environment variable STANDIN_PREFS (or StandIn.Reset) points at.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string s_Folder;

        internal static string Folder
        {
            get
            {
                if (s_Folder == null) SetFolder(Environment.GetEnvironmentVariable("STANDIN_PREFS") ?? Path.Combine(Environment.CurrentDirectory, "prefs"));
                return s_Folder;
            }
        }
        static string FilePath { get { return Path.Combine(Folder, "PlayerPrefs.txt"); } }

        internal static void SetFolder(string folder)
        {
            s_Folder = Path.GetFullPath(folder);
            Directory.CreateDirectory(s_Folder);
            s_Values = new Dictionary<string, object>();
            if (!File.Exists(FilePath)) return;
            foreach (string line in File.ReadAllLines(FilePath))
            {
                string[] p = line.Split('\t');
                if (p.Length < 3) continue;
                string key = Uri.UnescapeDataString(p[1]), value = Uri.UnescapeDataString(p[2]);
                s_Values[key] = p[0] == "i" ? int.Parse(value, CultureInfo.InvariantCulture)
                    : p[0] == "f" ? float.Parse(value, CultureInfo.InvariantCulture) : (object)value;
            }
        }
        static Dictionary<string, object> Values { get { if (s_Values == null) _ = Folder; return s_Values; } }

        public static void SetInt(string key, int value) { Values[key] = value; }
        public static void SetFloat(string key, float value) { Values[key] = value; }
        public static void SetString(string key, string value) { Values[key] = value; }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { return Values.TryGetValue(key, out object v) && v is int i ? i : defaultValue; }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { return Values.TryGetValue(key, out object v) && v is float f ? f : defaultValue; }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Values.TryGetValue(key, out object v) && v is string s ? s : defaultValue; }
        public static bool HasKey(string key) { return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { Values.Remove(key); }
        /// <summary>
        /// Save writes every key to one tab-separated text file in the folder, with each value's
        /// kind marked as i, f or s. Unity instead keeps PlayerPrefs in a store of the platform,
        /// such as the registry on Windows or a plist on macOS.
        /// </summary>
        public static void Save()
        {
            File.WriteAllLines(FilePath, Values.OrderBy(kv => kv.Key, StringComparer.Ordinal).Select(kv =>
                (kv.Value is int ? "i" : kv.Value is float ? "f" : "s") + "\t" + Uri.EscapeDataString(kv.Key) + "\t" +
                Uri.EscapeDataString(Convert.ToString(kv.Value, CultureInfo.InvariantCulture))));
        }
    }
}
