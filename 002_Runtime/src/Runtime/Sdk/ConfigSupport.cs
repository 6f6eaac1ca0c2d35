/*
 * Collects small helpers the SDK's config code relies on: a log that tags each message with
 * "[CoreKit]", PlayerPrefs lookup, file access relative to Application.persistentDataPath,
 * attribute scanning over this assembly, and AES-CBC decoding of stored strings.
 * ConfigSchemaHelper ties each grant and pay config class to its UniversalSdkType, and fills
 * ProjectConfig's private static _config from Resources only while that field is still null.
 * AssetBundleAssist probes Resources for per-SDK wrapper assets, and SdkConfig is a serializable
 * bag of build and channel settings.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;

namespace CoreKit
{
    /// <summary>The SDK's console log.</summary>
    public static class C
    {
        public static void Log(string message) => Debug.Log("[CoreKit] " + message);
        public static void LogWarning(string message) => Debug.LogWarning("[CoreKit] " + message);
        public static void LogError(string message) => Debug.LogError("[CoreKit] " + message);
    }

    /// <summary>Values the native side or the build left for the SDK (PlayerPrefs keys).</summary>
    public static class CE
    {
        /// <summary>
        /// Returns null, not an empty string, when the key was never stored, so callers can tell an
        /// absent value from one saved as "".
        /// </summary>
        public static string GetKeyValue(string key) => PlayerPrefs.HasKey(key) ? PlayerPrefs.GetString(key) : null;
    }
}

namespace CoreKit.Extension
{
    public static class StringExtensions
    {
        /// <summary>
        /// Null and "" come back unchanged; otherwise only the first character is lowered with the
        /// invariant culture, e.g. "AppId" becomes "appId".
        /// </summary>
        public static string FirstCharToLower(this string text) =>
            string.IsNullOrEmpty(text) ? text : char.ToLowerInvariant(text[0]) + text.Substring(1);
    }
}

namespace HSJ
{
    /// <summary>Files of the SDK under the persistent data folder, by relative path.</summary>
    public static class StringFileExtensions
    {

        /// <summary>The path under the persistent data folder.</summary>
        private static string FullPath(string path) => Path.Combine(Application.persistentDataPath, path);

        public static bool FileExists(this string path) => File.Exists(FullPath(path));

        public static string ReadFile(this string path) => File.ReadAllText(FullPath(path));

        public static void SaveFile(this string content, string path, bool overwrite)
        {
            var full = FullPath(path);
            // With overwrite false an existing file is left as it is and the call returns
            // silently; a missing file is still written.
            if (!overwrite && File.Exists(full)) return;
            // Creating the parent folder first lets a path such as "a/b/c.json" be saved when a
            // and b do not exist yet; folders that already exist are left alone.
            Directory.CreateDirectory(Path.GetDirectoryName(full));
            File.WriteAllText(full, content);
        }

        public static void DeleteFile(this string path)
        {
            if (File.Exists(FullPath(path))) File.Delete(FullPath(path));
        }
    }
}

namespace CoreKit.InternalScheduler.Editor
{
    public class AttributedClass<T> where T : Attribute
    {
        public Type Type;
        public T Attribute;
    }

    /// <summary>
    /// Scans only the assembly that declares ReflectionTools; with inherit false a type qualifies
    /// only when the attribute sits on the type itself, not on a base class, and each match pairs
    /// the type with its attribute instance.
    /// </summary>
    public static class ReflectionTools
    {
        /// <summary>Every type of this assembly carrying attribute T.</summary>
        public static List<AttributedClass<T>> GetAttributedClass<T>() where T : Attribute =>
            typeof(ReflectionTools).Assembly.GetTypes()
                .Select(t => new AttributedClass<T> { Type = t, Attribute = t.GetCustomAttribute<T>(false) })
                .Where(a => a.Attribute != null)
                .ToList();
    }
}

namespace CoreKit.Config
{
    /// <summary>AES-CBC decryption of the SDK's stored strings (base64 of IV + cipher text, key from the secret).</summary>
    public class AesDecryption
    {
        /// <summary>
        /// SHA-256 digest of the secret, so the key is 32 bytes and Decode runs AES-256 whatever
        /// the secret's length; a null secret is hashed as the empty string instead of throwing.
        /// </summary>
        private readonly byte[] _key;

        public AesDecryption(string secret)
        {
            using var sha = SHA256.Create();
            _key = sha.ComputeHash(Encoding.UTF8.GetBytes(secret ?? string.Empty));
        }

        public string Decode(string base64)
        {
            // Expects base64 of a 16-byte IV followed by the cipher text; malformed base64 throws
            // FormatException here.
            var data = Convert.FromBase64String(base64);
            using var aes = Aes.Create();
            aes.Key = _key;
            var iv = data.Take(16).ToArray();
            using var decryptor = aes.CreateDecryptor(_key, iv);
            // Decrypts everything after the IV with the default CBC mode and PKCS7 padding; input
            // shorter than 16 bytes gives a negative count and throws, and a wrong key or damaged
            // data normally fails on the padding with a CryptographicException.
            var plain = decryptor.TransformFinalBlock(data, 16, data.Length - 16);
            return Encoding.UTF8.GetString(plain);
        }
    }

    /// <summary>A distro without payment.</summary>
    [Serializable]
    public class NoPaymentType : IPayType
    {
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.NoPay.ToString();
    }

    /// <summary>The aggregated cashier: the player picks the pay way on its panel.</summary>
    [Serializable]
    public class GlobalAggregationPayType : IPayType
    {
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.GlobalAggregation.ToString();
    }

    /// <summary>Sign-in as a guest: the device is the account.</summary>
    [Serializable]
    public class GuestAuthGrantType : IGrantType
    {
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.Guest.ToString();
    }

    /// <summary>Lets Json.NET fill properties with private setters.</summary>
    public class PrivateSetterResolver : DefaultContractResolver
    {
        protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
        {
            var property = base.CreateProperty(member, memberSerialization);
            // Json.NET marks a property with a private setter as not writable; this turns writing
            // back on when a setter of any visibility exists, so only properties with no setter at
            // all stay unwritten.
            if (!property.Writable && member is PropertyInfo info)
                property.Writable = info.GetSetMethod(true) != null;
            return property;
        }
    }

    /// <summary>The grant (login) and pay types a distro config may name, and the project config.</summary>
    public static class ConfigSchemaHelper
    {
        public class ConfigTypeInfo
        {
            public UniversalSdkType type;
            public Type configType;
        }

        public static class RuleNameConverter
        {
            /// <summary>
            /// Keys are config classes and values the rule names they stand for; GetGrantTypes and
            /// GetPayTypes build their lists from this map alone, so a grant or pay class absent
            /// here is never offered.
            /// </summary>
            public static readonly Dictionary<Type, UniversalSdkType> TypeMap = new Dictionary<Type, UniversalSdkType>
            {
                [typeof(NativeAuthGrantType)] = UniversalSdkType.NativeAccount,
                [typeof(PasswordAuthGrantType)] = UniversalSdkType.PasswordAccount,
                [typeof(GuestAuthGrantType)] = UniversalSdkType.Guest,
                [typeof(NativePaymentType)] = UniversalSdkType.NativePay,
                [typeof(NoPaymentType)] = UniversalSdkType.NoPay,
                [typeof(GlobalAggregationPayType)] = UniversalSdkType.GlobalAggregation,
            };
        }

        public static List<ConfigTypeInfo> GetGrantTypes() => Infos(typeof(IGrantType));

        public static List<ConfigTypeInfo> GetPayTypes() => Infos(typeof(IPayType));

        /// <summary>
        /// Keeps the entries whose class implements the given interface, e.g. IGrantType selects
        /// GuestAuthGrantType with Guest; the list follows the dictionary's enumeration order.
        /// </summary>
        private static List<ConfigTypeInfo> Infos(Type kind) =>
            RuleNameConverter.TypeMap.Where(kv => kind.IsAssignableFrom(kv.Key))
                .Select(kv => new ConfigTypeInfo { type = kv.Value, configType = kv.Key }).ToList();

        /// <summary>Load the project config (Resources/ProjectConfig, JSON) once.</summary>
        public static void LoadConfigs()
        {
            // Reaches ProjectConfig's private static _config by reflection; if no such field
            // exists, GetField returns null and the method quietly does nothing.
            var field = typeof(ProjectConfig).GetField("_config", BindingFlags.NonPublic | BindingFlags.Static);
            // Returning when the field already holds a value makes repeated calls cheap and keeps
            // a config set earlier from being replaced.
            if (field == null || field.GetValue(null) != null) return;
            var text = Resources.Load<TextAsset>("ProjectConfig")?.text;
            // A missing asset or empty text installs a default ProjectConfig, so later calls skip
            // loading; malformed JSON throws from DeserializeObject.
            field.SetValue(null, string.IsNullOrEmpty(text) ? new ProjectConfig() : JsonConvert.DeserializeObject<ProjectConfig>(text));
        }
    }

    /// <summary>The SDK bundles of the build (one folder per Unity SDK under Resources/SdkWrappers).</summary>
    public static class AssetBundleAssist
    {
        public static IEnumerable<UnitySdkType> AllSdkTypes() => (UnitySdkType[])Enum.GetValues(typeof(UnitySdkType));

        /// <summary>
        /// Builds the path from the enum member's name, e.g. member X and name "Config" probe
        /// "SdkWrappers/X/Config"; Resources.Load returns null when nothing is there.
        /// </summary>
        public static bool Exists(UnitySdkType sdkType, string name) =>
            Resources.Load<UnityEngine.Object>($"SdkWrappers/{sdkType}/{name}") != null;

        public static UnityEngine.Object LoadAsset(string name) => Resources.Load<UnityEngine.Object>(name);
    }

    /// <summary>The channel package settings the build writes (base of SdkConfigBuild).</summary>
    [Serializable]
    public class SdkConfig
    {
        public string channel, loginChannel, account, pay, analysis, distribution, environment, reportData, package;
        public string packageName, appId, appKey, baseUrl, gameId, leyuAppId, gameName, leyuKey, leyuSecretKey, gameCode;
        public string appleAppId, macAppId, windowsAppId;
        public int androidTargetSdkVersion, androidMinSdkVersion;
        public bool isArm64, isArm32, useGradle, useIL2CPP;
        public string agent, projectName;
        public bool debug, allowReadPhoneState;
        public string obbVersion, patchVersion;
        public bool Sandbox, leyuSandbox, initApplication;
        public string setting, GMId, LeYuId, leyuVersion, resVersion, bundleMode;
        public bool useBatch;
        public string cp_id, adAgent, gameVersion, abi, amapKey;
        /// <summary>
        /// The list and dictionary fields start empty rather than null, so a freshly constructed
        /// SdkConfig can be iterated without checks.
        /// </summary>
        public List<DistroInfo> distroInfos = new List<DistroInfo>();
        public string openAgent;
        public List<UnitySdkInfo> unitySdks = new List<UnitySdkInfo>();
        public List<UnitySdkInfo> sortUnitySdks = new List<UnitySdkInfo>();
        public Dictionary<string, string> appParam = new Dictionary<string, string>();
        public Dictionary<string, string> sdkParam = new Dictionary<string, string>();
        public string AppVersion, subChannelID, subChannelName;

        /// <summary>Resolve the privacy hosts through the PDNS service.</summary>
        public bool usePDns;
    }
}
