// Stand-in for Easy Save 3 (Moodkie): a keyed JSON store per file under Application.persistentDataPath.
// A file's plain text is a JSON object {key: {"__type": type, "value": value}}; on disk it is Gzip'd and/or
// AES-encrypted as its settings say. Location.Cache keeps the file in memory until StoreCachedFile.
// Values are written by Newtonsoft (TypeNameHandling.Auto); [ES3NonSerializable] members and references to
// Unity objects are skipped, [ES3Serializable]/[SerializeField] private fields are kept.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

public static class ES3
{
    public enum Location { File, PlayerPrefs, InternalMS, Resources, Cache }
    public enum CompressionType { None, Gzip }
    public enum EncryptionType { None, AES }

    static readonly Dictionary<string, JObject> cache = new Dictionary<string, JObject>();

    internal static readonly JsonSerializer Serializer = JsonSerializer.Create(new JsonSerializerSettings
    {
        TypeNameHandling = TypeNameHandling.Auto,
        ReferenceLoopHandling = ReferenceLoopHandling.Ignore,
        ContractResolver = new ES3ContractResolver(),
        ObjectCreationHandling = ObjectCreationHandling.Replace,
    });

    // a Vector2Int dictionary key is written as its text "(x, y)" and read back from it, as ES3 round-trips such keys
    static ES3() => System.ComponentModel.TypeDescriptor.AddAttributes(typeof(UnityEngine.Vector2Int),
        new System.ComponentModel.TypeConverterAttribute(typeof(Vector2IntKeyConverter)));

    internal sealed class Vector2IntKeyConverter : System.ComponentModel.TypeConverter
    {
        public override bool CanConvertFrom(System.ComponentModel.ITypeDescriptorContext c, Type t) => t == typeof(string);
        // values stay JSON objects {x, y}; only keys go through text
        public override bool CanConvertTo(System.ComponentModel.ITypeDescriptorContext c, Type t) => false;
        public override object ConvertFrom(System.ComponentModel.ITypeDescriptorContext c, System.Globalization.CultureInfo ci, object v)
        {
            var xy = ((string)v).Trim('(', ')').Split(',');
            return new UnityEngine.Vector2Int(int.Parse(xy[0]), int.Parse(xy[1]));
        }
    }

    // a member declared System.Enum keeps its enum type (as ES3 does), else it would come back as a bare number
    internal sealed class BoxedEnumConverter : JsonConverter
    {
        public override bool CanConvert(Type t) => t == typeof(Enum);
        public override void WriteJson(JsonWriter w, object v, JsonSerializer s) =>
            new JObject { ["enum"] = v.GetType().AssemblyQualifiedName, ["value"] = Convert.ToInt64(v) }.WriteTo(w);
        public override object ReadJson(JsonReader r, Type t, object existing, JsonSerializer s)
        {
            if (r.TokenType == JsonToken.Null) return null;
            var o = JObject.Load(r);
            return (Enum)Enum.ToObject(Type.GetType((string)o["enum"], true), (long)o["value"]);
        }
    }

    /// <summary>
    /// The path is always resolved to a file, so Location.PlayerPrefs, Resources and InternalMS all
    /// behave as Location.File in this stub. Easy Save instead keeps PlayerPrefs data in Unity's
    /// PlayerPrefs and reads Resources files from the project's Resources folders.
    /// </summary>
    static string FullPath(ES3Settings s)
    {
        var p = s.path ?? ES3Settings.DefaultPath;
        return Path.IsPathRooted(p) ? p : Path.Combine(UnityEngine.Application.persistentDataPath, p);
    }

    // ---- file bytes <-> plain text ----
    static byte[] Encode(string text, ES3Settings s)
    {
        var bytes = Encoding.UTF8.GetBytes(text);
        if (s.compressionType == CompressionType.Gzip) bytes = CompressBytes(bytes);
        if (s.encryptionType == EncryptionType.AES) bytes = Aes(bytes, s.encryptionPassword, true);
        return bytes;
    }

    static string Decode(byte[] bytes, ES3Settings s)
    {
        if (s.encryptionType == EncryptionType.AES) bytes = Aes(bytes, s.encryptionPassword, false);
        if (s.compressionType == CompressionType.Gzip) bytes = DecompressBytes(bytes);
        return Encoding.UTF8.GetString(bytes);
    }

    static byte[] Aes(byte[] data, string password, bool encrypt)
    {
        using var aes = System.Security.Cryptography.Aes.Create();
        if (encrypt)
        {
            aes.GenerateIV();
            aes.Key = Rfc2898DeriveBytes.Pbkdf2(password ?? "", aes.IV, 100, HashAlgorithmName.SHA1, 16);
            using var ms = new MemoryStream();
            ms.Write(aes.IV, 0, aes.IV.Length);
            using (var cs = new CryptoStream(ms, aes.CreateEncryptor(), CryptoStreamMode.Write)) cs.Write(data, 0, data.Length);
            return ms.ToArray();
        }
        var iv = new byte[16];
        Array.Copy(data, iv, 16);
        aes.IV = iv;
        aes.Key = Rfc2898DeriveBytes.Pbkdf2(password ?? "", iv, 100, HashAlgorithmName.SHA1, 16);
        using var input = new MemoryStream(data, 16, data.Length - 16);
        using var dec = new CryptoStream(input, aes.CreateDecryptor(), CryptoStreamMode.Read);
        using var outMs = new MemoryStream();
        dec.CopyTo(outMs);
        return outMs.ToArray();
    }

    public static byte[] CompressBytes(byte[] bytes)
    {
        using var ms = new MemoryStream();
        using (var gz = new GZipStream(ms, CompressionMode.Compress)) gz.Write(bytes, 0, bytes.Length);
        return ms.ToArray();
    }

    static byte[] DecompressBytes(byte[] bytes)
    {
        using var input = new GZipStream(new MemoryStream(bytes), CompressionMode.Decompress);
        using var ms = new MemoryStream();
        input.CopyTo(ms);
        return ms.ToArray();
    }

    static string ReadFileText(ES3Settings s)
    {
        var path = FullPath(s);
        if (!File.Exists(path)) return null;
        var bytes = File.ReadAllBytes(path);
        return bytes.Length == 0 ? "" : Decode(bytes, s);
    }

    static void WriteFileText(string text, ES3Settings s)
    {
        var path = FullPath(s);
        var dir = Path.GetDirectoryName(path);
        if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
        File.WriteAllBytes(path, Encode(text, s));
    }

    static JObject Parse(string text) => string.IsNullOrWhiteSpace(text) ? new JObject() : JObject.Parse(text);

    /// <summary>The key table of the settings' file (the cached copy for Location.Cache).</summary>
    static JObject Table(ES3Settings s)
    {
        if (s.location == Location.Cache)
        {
            var key = FullPath(s);
            if (!cache.TryGetValue(key, out var t)) cache[key] = t = Parse(ReadFileText(s));
            return t;
        }
        return Parse(ReadFileText(s));
    }

    static void Commit(JObject table, ES3Settings s)
    {
        if (s.location != Location.Cache) WriteFileText(table.ToString(Formatting.None), s);
    }

    // ---- keyed API ----
    public static void Save<T>(string key, T value, ES3Settings settings)
    {
        var table = Table(settings);
        var entry = new JObject
        {
            ["__type"] = typeof(T).AssemblyQualifiedName,
            ["value"] = value == null ? JValue.CreateNull() : JToken.FromObject(value, Serializer),
        };
        table[key] = entry;
        Commit(table, settings);
    }

    public static T Load<T>(string key, T defaultValue, ES3Settings settings)
    {
        var table = Table(settings);
        return table.TryGetValue(key, out var entry) ? Read<T>(entry) : defaultValue;
    }

    static T Read<T>(JToken entry)
    {
        var v = entry is JObject o && o.ContainsKey("__type") ? o["value"] : entry;
        return v == null || v.Type == JTokenType.Null ? default : v.ToObject<T>(Serializer);
    }

    public static bool KeyExists(string key) => KeyExists(key, new ES3Settings());
    public static bool KeyExists(string key, ES3Settings settings) => Table(settings).ContainsKey(key);

    public static void DeleteKey(string key, ES3Settings settings)
    {
        var table = Table(settings);
        if (table.Remove(key)) Commit(table, settings);
    }

    public static void DeleteFile(ES3Settings settings)
    {
        if (settings.location == Location.Cache) cache.Remove(FullPath(settings));
        else if (File.Exists(FullPath(settings))) File.Delete(FullPath(settings));
    }

    // ---- cache ----
    /// <summary>Loads the file from storage into the cache (an empty table when there is none).</summary>
    public static void CacheFile(ES3Settings settings)
    {
        var file = new ES3Settings(settings.path, settings) { location = Location.File };
        cache[FullPath(settings)] = Parse(ReadFileText(file));
    }

    /// <summary>Writes the cached copy to storage.</summary>
    public static void StoreCachedFile(ES3Settings settings)
    {
        var key = FullPath(settings);
        if (!cache.TryGetValue(key, out var table)) return;
        WriteFileText(table.ToString(Formatting.None), new ES3Settings(settings.path, settings) { location = Location.File });
    }

    // ---- raw ----
    public static void SaveRaw(string str, ES3Settings settings)
    {
        if (settings.location == Location.Cache) cache[FullPath(settings)] = Parse(str);
        else WriteFileText(str ?? "", settings);
    }


    /// <summary>The file's plain text ("" when there is none).</summary>
    public static string LoadRawString(ES3Settings settings)
    {
        if (settings.location == Location.Cache)
            return cache.TryGetValue(FullPath(settings), out var t) ? t.ToString(Formatting.None) : "";
        return ReadFileText(settings) ?? "";
    }

    public static byte[] LoadRawBytes(ES3Settings settings) => Encoding.UTF8.GetBytes(LoadRawString(settings));
}

public class ES3Settings
{
    internal const string DefaultPath = "SaveFile.es3";

    public string path = DefaultPath;
    public ES3.Location location = ES3.Location.File;
    public ES3.EncryptionType encryptionType = ES3.EncryptionType.None;
    public ES3.CompressionType compressionType = ES3.CompressionType.None;
    internal string encryptionPassword = "password";

    public ES3Settings(params Enum[] enums) { Apply(enums); }
    public ES3Settings(string path, params Enum[] enums) { if (path != null) this.path = path; Apply(enums); }
    public ES3Settings(string path, ES3Settings settings)
    {
        if (settings != null)
        {
            location = settings.location; encryptionType = settings.encryptionType;
            compressionType = settings.compressionType; encryptionPassword = settings.encryptionPassword;
        }
        this.path = path ?? settings?.path ?? DefaultPath;
    }

    void Apply(Enum[] enums)
    {
        if (enums == null) return;
        foreach (var e in enums)
        {
            if (e is ES3.Location l) location = l;
            else if (e is ES3.EncryptionType et) encryptionType = et;
            else if (e is ES3.CompressionType ct) compressionType = ct;
        }
    }
}

/// <summary>Leaves the member out of what Easy Save writes.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property | AttributeTargets.Class)]
public class ES3NonSerializable : Attribute { }

/// <summary>Makes Easy Save write the (private) member.</summary>
[AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
public class ES3Serializable : Attribute { }

internal sealed class ES3ContractResolver : DefaultContractResolver
{
    // a class without a parameterless constructor is made uninitialised, then filled (as ES3's reflection makes it)
    protected override JsonObjectContract CreateObjectContract(Type objectType)
    {
        var contract = base.CreateObjectContract(objectType);
        if (!objectType.IsValueType && !objectType.IsAbstract && objectType.GetConstructor(Type.EmptyTypes) == null && contract.CreatorParameters.Count > 0)
        {
            contract.OverrideCreator = _ => System.Runtime.CompilerServices.RuntimeHelpers.GetUninitializedObject(objectType);
            contract.CreatorParameters.Clear(); // every member filled from the file
        }
        return contract;
    }

    protected override List<MemberInfo> GetSerializableMembers(Type objectType)
    {
        // Unity value types (Vector3, Color, ...): their public fields only.
        if (objectType.IsValueType && (objectType.Namespace ?? "").StartsWith("UnityEngine"))
            return new List<MemberInfo>(objectType.GetFields(BindingFlags.Public | BindingFlags.Instance));
        var members = base.GetSerializableMembers(objectType);
        for (var t = objectType; t != null && t != typeof(object); t = t.BaseType)
            foreach (var f in t.GetFields(BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.DeclaredOnly))
                if ((f.IsDefined(typeof(ES3Serializable), true) || f.IsDefined(typeof(UnityEngine.SerializeField), true)) && !members.Contains(f))
                    members.Add(f);
        return members;
    }

    protected override JsonProperty CreateProperty(MemberInfo member, MemberSerialization memberSerialization)
    {
        var p = base.CreateProperty(member, memberSerialization);
        // Unlike Easy Save, which saves references to Unity objects through its reference manager,
        // this stub leaves out every member whose type is a UnityEngine.Object, so such members
        // are neither written nor restored on load.
        if (member.IsDefined(typeof(ES3NonSerializable), true) || typeof(UnityEngine.Object).IsAssignableFrom(p.PropertyType)
            || member is FieldInfo f && f.IsNotSerialized
            || member is PropertyInfo pi && (pi.SetMethod == null || !pi.SetMethod.IsPublic) && !member.IsDefined(typeof(ES3Serializable), true))
        {
            p.Ignored = true;
            return p;
        }
        if (member.IsDefined(typeof(ES3Serializable), true) || member.IsDefined(typeof(UnityEngine.SerializeField), true))
        {
            p.Readable = true; p.Writable = true;
        }
        if (p.PropertyType == typeof(Enum)) p.Converter = new ES3.BoxedEnumConverter();
        return p;
    }
}
