// Stand-in for Unity's asset access and small stores: Resources, TextAsset and PlayerPrefs (a JSON file in
// Application.persistentDataPath). Assets come from Engine.RegisterAsset / Engine.LoadAsset.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json;

namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly byte[] m_Bytes;
        public TextAsset() : this("") { }
        public TextAsset(string text) { m_Bytes = Encoding.UTF8.GetBytes(text ?? ""); }
        internal TextAsset(byte[] bytes) { m_Bytes = bytes ?? Array.Empty<byte>(); }
        public string text
        {
            get
            {
                int skip = m_Bytes.Length >= 3 && m_Bytes[0] == 0xEF && m_Bytes[1] == 0xBB && m_Bytes[2] == 0xBF ? 3 : 0;
                return Encoding.UTF8.GetString(m_Bytes, skip, m_Bytes.Length - skip);
            }
        }
        public byte[] bytes => m_Bytes;
        public override string ToString() => text;
    }

    public sealed class Resources
    {
        // A Resources path is looked up under every "Resources" folder: registered assets first, then files.
        static Object Find(string path, Type type)
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            var reg = Engine.RegisteredAssets.FirstOrDefault(kv => Matches(kv.Key, path) && (type.IsInstanceOfType(kv.Value) || kv.Value is GameObject && typeof(Component).IsAssignableFrom(type)));
            if (reg.Key != null) return Engine.LoadAsset(reg.Key, type);
            foreach (var dir in ResourceDirs())
            {
                var loc = dir + "/" + path;
                if (Engine.FindDataFile(loc) != null) return Engine.LoadAsset(loc, type);
            }
            // With no match, Engine.LoadAsset still runs, so a missing art asset such as a Sprite
            // comes back as a blank placeholder, where Unity's Resources.Load returns null.
            return Engine.LoadAsset("Assets/Resources/" + path, type);
        }

        static bool Matches(string location, string path)
        {
            if (string.Equals(location, path, StringComparison.OrdinalIgnoreCase)) return true;
            int i = location.IndexOf("Resources/", StringComparison.OrdinalIgnoreCase);
            if (i < 0) return false;
            var rest = location.Substring(i + "Resources/".Length);
            int dot = rest.LastIndexOf('.');
            if (dot > rest.LastIndexOf('/')) rest = rest.Substring(0, dot);
            return string.Equals(rest, path, StringComparison.OrdinalIgnoreCase);
        }

        static List<string> s_Dirs;
        static IEnumerable<string> ResourceDirs()
        {
            if (s_Dirs != null) return s_Dirs;
            var root = Engine.RepoRoot;
            var assets = Path.Combine(root, "Assets");
            var dirs = Directory.Exists(assets)
                ? Directory.EnumerateDirectories(assets, "Resources", SearchOption.AllDirectories).Select(d => Path.GetRelativePath(root, d).Replace('\\', '/')).ToList()
                : new List<string>();
            return s_Dirs = dirs;
        }

        public static Object Load(string path) => Find(path, typeof(Object));
        public static Object Load(string path, Type systemTypeInstance) => Find(path, systemTypeInstance);
        public static T Load<T>(string path) where T : Object => Find(path, typeof(T)) as T;
        /// <summary>
        /// Only assets Engine already holds are returned: registered ones, or files an earlier load
        /// read in. Unity instead loads every asset under that Resources folder.
        /// </summary>
        public static T[] LoadAll<T>(string path) where T : Object
        {
            path = (path ?? "").Replace('\\', '/').Trim('/');
            return Engine.RegisteredAssets.Where(kv => kv.Value is T && (Matches(kv.Key, path) || kv.Key.IndexOf("Resources/" + path + "/", StringComparison.OrdinalIgnoreCase) >= 0))
                .Select(kv => (T)kv.Value).ToArray();
        }
        /// <summary>
        /// Nothing is unloaded here. Unity frees unreferenced assets before the operation
        /// completes.
        /// </summary>
        public static AsyncOperation UnloadUnusedAssets() { var op = new AsyncOperation(); op.Complete(); return op; }
    }

    public class PlayerPrefs
    {
        static Dictionary<string, object> s_Values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, object> Values
        {
            get
            {
                if (s_Values != null) return s_Values;
                s_Values = new Dictionary<string, object>();
                try
                {
                    if (File.Exists(FilePath))
                        s_Values = JsonConvert.DeserializeObject<Dictionary<string, object>>(File.ReadAllText(FilePath)) ?? s_Values;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs file unreadable: " + e.Message); }
                return s_Values;
            }
        }

        /// <summary>
        /// Each setter writes the whole file at once, while Unity keeps changes in memory until
        /// Save or quitting.
        /// </summary>
        public static void SetInt(string key, int value) { Values[key] = (long)value; Save(); }
        public static void SetFloat(string key, float value) { Values[key] = (double)value; Save(); }
        public static void SetString(string key, string value) { Values[key] = value; Save(); }
        public static int GetInt(string key) => GetInt(key, 0);
        public static int GetInt(string key, int defaultValue) => Values.TryGetValue(key, out var v) && v is long l ? (int)l : defaultValue;
        public static float GetFloat(string key) => GetFloat(key, 0f);
        public static float GetFloat(string key, float defaultValue) => Values.TryGetValue(key, out var v) && v is double d ? (float)d : defaultValue;
        public static string GetString(string key) => GetString(key, "");
        public static string GetString(string key, string defaultValue) => Values.TryGetValue(key, out var v) && v is string s ? s : defaultValue;
        public static bool HasKey(string key) => Values.ContainsKey(key);
        public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }
        public static void DeleteAll() { Values.Clear(); Save(); }
        public static void Save()
        {
            try { File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values)); }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs not saved: " + e.Message); }
        }
    }
}
