// Stand-in for UnityEngine.PlayerPrefs: the key/value store is kept in PlayerPrefs.json in Application.persistentDataPath.
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class PlayerPrefs
    {
        static string s_File;
        static JObject s_Data;

        static JObject Data
        {
            get
            {
                var file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_Data == null || s_File != file)
                {
                    s_File = file;
                    s_Data = File.Exists(file) ? JObject.Parse(File.ReadAllText(file)) : new JObject();
                }
                return s_Data;
            }
        }

        internal static void ClearCache() { s_Data = null; s_File = null; }

        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Data[key] is JValue v && v.Type == JTokenType.Integer ? (int)v : defaultValue;
        /// <summary>
        /// Each Set call here writes the whole file at once, while Unity keeps changes in memory
        /// until Save is called or the application quits.
        /// </summary>
        public static void SetInt(string key, int value) { Data[key] = value; Save(); }

        public static float GetFloat(string key, float defaultValue) => Data[key] is JValue v && (v.Type == JTokenType.Float || v.Type == JTokenType.Integer) ? (float)v : defaultValue;
        public static void SetFloat(string key, float value) { Data[key] = value; Save(); }

        public static void Save() => File.WriteAllText(s_File ?? Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"), Data.ToString(Formatting.Indented));
    }
}
