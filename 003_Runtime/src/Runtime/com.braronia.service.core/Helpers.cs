/*
 * Holds the shared SDK plumbing: header-name constants, the supported game-language list, and
 * invariant-culture readers for JSON token values. It also has a UTC clock, a lazily created
 * singleton base, and a process-wide configuration holder for the language setting.
 * SafePlayerPrefs is a string key/value store backed by one JSON file. It loads that file into
 * memory on the first access through Values, and serves every later read from that cache. Each
 * SetStringToFile call rewrites the whole file from the cache.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;
using UnityEngine;

namespace BraroNia.Services.Core
{
    /// <summary>Header names of the request context (SdkContext) on the shared HttpClient.</summary>
    public static class XLanguageHeader { public const string Key = "X-Language"; }
    public static class XDistroHeader { public const string Key = "X-Distro-Id"; }
    public static class XDeviceHeader { public const string Key = "X-Device-Id"; }
    public static class XGameVersionHeader { public const string Key = "X-Game-Version"; }
    public static class XSDKVersionHeader { public const string Key = "X-SDK-Version"; }
    public static class XGameIdHeader { public const string Key = "X-Game-Id"; }
    public static class XDeliveryPlatformHeader { public const string Key = "X-Delivery-Platform"; }
    public static class XTokenHeader { public const string Key = "X-Token"; }
    public static class xGameLang { public const string Key = "X-Game-Lang"; }

    public static class Constant
    {
        /// <summary>Game languages the SDK's services answer in, in order of preference.</summary>
        public static readonly string[] SDKSupportedGameLangs =
            { "zh_hans", "zh_hant", "en_us", "ja_jp", "ko_kr", "ru_ru", "pt_br", "es_es" };
    }

    public static class JsonTokenUtils
    {
        /// <summary>
        /// Convert.ToString with invariant culture makes the text of a numeric token independent of
        /// the device locale; a null token value yields an empty string.
        /// </summary>
        public static string GetStringValue(JsonReader reader) => Convert.ToString(reader.Value, System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// A null token value converts to 0, a numeric string such as "42" parses, and a value
        /// beyond the int range such as 3000000000 throws OverflowException.
        /// </summary>
        public static int GetInt32Value(JsonReader reader) => Convert.ToInt32(reader.Value, System.Globalization.CultureInfo.InvariantCulture);

        public static long GetInt64Value(JsonReader reader) => Convert.ToInt64(reader.Value, System.Globalization.CultureInfo.InvariantCulture);
    }
}

namespace BraroNia.Services.Core.Libs
{
    public static class UnixTime
    {
        /// <summary>
        /// Returns UTC rather than local time, so values do not shift with the device's time zone.
        /// </summary>
        public static DateTime CurrentTime => DateTime.UtcNow;
    }

    /// <summary>Base of the SDK's stateless helpers: one shared instance made on first use.</summary>
    public abstract class Singleton<T> where T : class
    {
        /// <summary>
        /// Static fields are per closed generic type, so Singleton&lt;A&gt; and Singleton&lt;B&gt;
        /// each keep their own instance.
        /// </summary>
        private static T _instance;

        /// <summary>
        /// Passing true to CreateInstance lets T keep a non-public parameterless constructor, so
        /// callers go through Instance instead of new.
        /// </summary>
        public static T Instance => _instance ??= (T)Activator.CreateInstance(typeof(T), true);
    }
}

namespace BraroNia.Service.Core.Runtime.Configuration
{
    public class ServiceConfiguration
    {
        /// <summary>
        /// LanguageSetting starts as null until something assigns it.
        /// </summary>
        public static ServiceConfiguration Instance { get; } = new ServiceConfiguration();

        /// <summary>The game language chosen in the SDK settings; empty means follow the system language.</summary>
        public string LanguageSetting { get; set; }
    }
}

namespace BraroNia.Common
{
    /// <summary>Key/value strings kept in a file of their own under the persistent data path (survives PlayerPrefs resets).</summary>
    public class SafePlayerPrefs
    {
        public static SafePlayerPrefs Instance { get; } = new SafePlayerPrefs();

        /// <summary>
        /// Null until Values is first read; afterwards it is the in-memory copy that every read and
        /// write goes through.
        /// </summary>
        private Dictionary<string, string> _values;

        /// <summary>
        /// Resolves to &lt;persistentDataPath&gt;/BraroNia/SafePlayerPrefs.json.
        /// </summary>
        private static string FilePath => Path.Combine(Application.persistentDataPath, "BraroNia", "SafePlayerPrefs.json");

        private Dictionary<string, string> Values
        {
            get
            {
                // Once loaded, the file is not read again, so changes made to it afterwards by
                // other code are not seen.
                if (_values != null) return _values;
                try
                {
                    // A missing file, or a file whose JSON is the literal null, leaves _values
                    // null, and the fallback below replaces it with an empty dictionary.
                    _values = File.Exists(FilePath)
                        ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(FilePath))
                        : null;
                }
                catch (Exception e)
                {
                    // A corrupt or unreadable file is only logged: the store starts empty, and the
                    // next SetStringToFile overwrites the file with the new contents.
                    Debug.LogWarning($"SafePlayerPrefs: unreadable file {FilePath}: {e.Message}");
                }

                return _values ??= new Dictionary<string, string>();
            }
        }

        public bool HasKey(string key) => Values.ContainsKey(key);

        /// <summary>
        /// A missing key gives an empty string, not null, so only HasKey tells a missing key from a
        /// stored empty value.
        /// </summary>
        public string GetStringByFile(string key) => Values.TryGetValue(key, out var v) ? v : string.Empty;

        public void SetStringToFile(string key, string value)
        {
            // The in-memory value changes first, so if the write below throws, reads still see the
            // new value until the process restarts.
            Values[key] = value;
            // Needed before the first save, because File.WriteAllText does not create the BraroNia
            // folder.
            Directory.CreateDirectory(Path.GetDirectoryName(FilePath));
            File.WriteAllText(FilePath, JsonConvert.SerializeObject(Values));
        }
    }
}
