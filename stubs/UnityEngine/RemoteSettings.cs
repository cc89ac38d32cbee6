// Stand-in for Unity's remote config service (RemoteSettings, whose values live on a server).
// The values come from a JSON file of flat {key: value} whose path is the environment variable
// REMOTE_SETTINGS_FILE (unset, or no such file: no keys). The file is read on first use, as Unity
// starts with the values it kept; ForceUpdate reads it again and raises Updated on the next frame,
// from a hidden object's Update (so a game that is stopped before then gets no Updated).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace UnityEngine
{
    public static class RemoteSettings
    {
        public const string FileSetting = "REMOTE_SETTINGS_FILE";

        public delegate void UpdatedEventHandler();
        public static event UpdatedEventHandler Updated;

        static Dictionary<string, JToken> values = Read() ?? new Dictionary<string, JToken>();

        public static void ForceUpdate()
        {
            values = Read() ?? values;   // an unreadable file keeps the values there were
            var go = new GameObject("RemoteSettings update");
            Object.DontDestroyOnLoad(go);
            go.AddComponent<UpdateAnswer>();
        }

        sealed class UpdateAnswer : MonoBehaviour
        {
            void Update()
            {
                Destroy(gameObject);
                Updated?.Invoke();
            }
        }

        public static bool HasKey(string key) { return key != null && values.ContainsKey(key); }

        public static string GetString(string key, string defaultValue = "")
        {
            if (!HasKey(key)) return defaultValue;
            var v = values[key];
            return v.Type == JTokenType.String ? (string)v : v.ToString(Formatting.None);
        }

        public static int GetInt(string key, int defaultValue = 0)
        {
            try { return HasKey(key) ? values[key].Value<int>() : defaultValue; }
            catch (Exception) { return defaultValue; }
        }

        public static bool GetBool(string key, bool defaultValue = false)
        {
            try { return HasKey(key) ? values[key].Value<bool>() : defaultValue; }
            catch (Exception) { return defaultValue; }
        }

        static Dictionary<string, JToken> Read()
        {
            var result = new Dictionary<string, JToken>();
            string path = Environment.GetEnvironmentVariable(FileSetting);
            if (string.IsNullOrEmpty(path) || !File.Exists(path)) return result;
            try
            {
                foreach (var p in JObject.Parse(File.ReadAllText(path)).Properties()) result[p.Name] = p.Value;
                return result;
            }
            catch (Exception e)
            {
                Debug.LogError("RemoteSettings: cannot read " + path + ": " + e.Message);
                return null;
            }
        }
    }
}
