/*
 * Holds startup constants and helpers for hot updates. DebugConstants lets a subclass's static
 * fields be overwritten by name at runtime and saved to PlayerPrefs, and Constants reloads those
 * overrides from its static constructor. Server URLs are read from environment variables, with
 * loopback fallbacks, on every access. The file also has path helpers that prefer a downloaded
 * hotfix script over the packaged one, serializable hotfix config data and global holders.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using UnityEngine;

namespace Builtin.Common
{
    /// <summary>
    /// 资源热更模式 (AssetsLoader.InitializeThenPatch / PatchManager.Run)
    /// </summary>
    public enum HotfixMode
    {
        /// <summary>单机: 包内资源</summary>
        Offline = 0,
        /// <summary>联机: 从资源服务器下载补丁</summary>
        Host = 1,
        /// <summary>编辑器模拟</summary>
        EditorSimulate = 2,
    }

    /// <summary>
    /// 可调试的静态常量: 子类的 public static 字段可以被 SetValue 按名字改写, 改写值保存在 PlayerPrefs, 下次 Initialization 时读回.
    /// </summary>
    public class DebugConstants<T>
    {
        /// <summary>
        /// Keys are scoped by the subclass name; the field requestTimeout on Constants is stored as
        /// "DebugConstants.Constants.requestTimeout".
        /// </summary>
        private static string Key(string name) => $"DebugConstants.{typeof(T).Name}.{name}";

        /// <summary>
        /// Lookup includes non-public static fields, so SetValue can write one, but Initialization
        /// reads back only public fields.
        /// </summary>
        private static FieldInfo Field(string name) =>
            typeof(T).GetField(name, BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Static);

        /// <summary>读回保存过的改写值</summary>
        public static void Initialization()
        {
            foreach (var field in typeof(T).GetFields(BindingFlags.Public | BindingFlags.Static))
            {
                // Const (IsLiteral) and readonly (IsInitOnly) fields cannot be assigned by
                // reflection, so they are skipped.
                if (field.IsLiteral || field.IsInitOnly) continue;
                var key = Key(field.Name);
                if (PlayerPrefs.HasKey(key))
                    Assign(field, PlayerPrefs.GetString(key));
            }
        }

        /// <summary>改写并保存一个静态字段</summary>
        public static void SetValue(string name, string value)
        {
            var field = Field(name);
            if (field == null || field.IsLiteral || field.IsInitOnly) return;
            Assign(field, value);
            // The value is saved only after Assign has converted and written it without throwing.
            PlayerPrefs.SetString(Key(name), value);
            PlayerPrefs.Save();
        }

        private static void Assign(FieldInfo field, string value)
        {
            var type = field.FieldType;
            // Enums are parsed by name or number; other types go through Convert.ChangeType. A
            // string that cannot be converted throws, and inside the static constructor that
            // surfaces as a type initialization failure.
            object v = type.IsEnum ? Enum.Parse(type, value) : Convert.ChangeType(value, type);
            field.SetValue(null, v);
        }
    }

    /// <summary>
    /// 内置常量. 服务器地址是设置: 环境变量 BRARONIA_SERVER_URL (平台/存档服务) 与 BRARONIA_MSG_URL (消息服务),
    /// 代码里没有正式服地址, 因此未设置时都指向本机 127.0.0.1 (本地服务替身).
    /// </summary>
    public class Constants : DebugConstants<Constants>
    {
        static Constants()
        {
            // Static field initializers run before this body, so saved overrides replace the
            // defaults below.
            Initialization();
        }

        private static string Setting(string name, string fallback)
        {
            var value = Environment.GetEnvironmentVariable(name);
            // Empty and unset variables both fall back.
            return string.IsNullOrEmpty(value) ? fallback : value;
        }

        private const string kLoopbackUrl = "http://127.0.0.1:5080";
        private const string kLoopbackMsgUrl = "mqtt://127.0.0.1:1883";

        /// <summary>
        /// Stored as an int, so a saved value such as "1" converts back through Convert.ChangeType.
        /// </summary>
        public static int resHotfixMode = (int)HotfixMode.Offline;

        public static string hotfixScriptSuffix = "dll.bytes";
        public static string hotfixAssemble = "Assembly-CSharp";
        public static string hotfixScriptVersionCode = "1";
        public static string builtinVersionName = "1.0.0";
        public static int builtinVersionCodeInt = 1;

        public static string localLoadUrl => Application.streamingAssetsPath;
        public static string persistentDataPath => Application.persistentDataPath;

        public static string releaseUrl => Setting("BRARONIA_SERVER_URL", kLoopbackUrl);
        /// <summary>
        /// Console and local URLs fall back to releaseUrl, which falls back in turn to the loopback
        /// address.
        /// </summary>
        public static string consoleUrl => Setting("BRARONIA_CONSOLE_URL", releaseUrl);
        public static string localUrl => Setting("BRARONIA_LOCAL_URL", releaseUrl);
        public static string releaseMsgUrl => Setting("BRARONIA_MSG_URL", kLoopbackMsgUrl);
        public static string consoleMsgUrl => Setting("BRARONIA_CONSOLE_MSG_URL", releaseMsgUrl);

        public static bool isConsole;
        public static bool isLocal;
        public static bool isBuglyDebug;
        public static bool isTADebug;
        public static bool firstActive = true;
        public static bool nonePlayerMode;

        /// <summary>服务器时间同步间隔 (秒)</summary>
        public static float serverTimeSyncInterval = 300;
        /// <summary>网络请求超时 (秒)</summary>
        public static float requestTimeout = 10;
    }

    /// <summary>
    /// 热更路径
    /// </summary>
    public static class PathHelper
    {
        /// <summary>热更脚本的下载目录</summary>
        public static string hotfixScriptPath => Path.Combine(Application.persistentDataPath, "Hotfix");

        /// <summary>最新下载的热更脚本路径, 没有下载过则返回包内路径</summary>
        public static string GetScriptLatestPath(string assemblyName)
        {
            var file = $"{assemblyName}.{Constants.hotfixScriptSuffix}";
            var downloaded = Path.Combine(hotfixScriptPath, file);
            // For "Assembly-CSharp" the file is "Assembly-CSharp.dll.bytes"; the copy in the
            // download folder wins if it exists.
            return File.Exists(downloaded) ? downloaded : Path.Combine(Constants.localLoadUrl, file);
        }

        public static string PathToUrl(string path)
        {
            // Null, empty, and anything already holding "://" is returned unchanged. Other paths
            // are made absolute, relative to the current directory, and turned into a file URI.
            if (string.IsNullOrEmpty(path) || path.Contains("://")) return path;
            return new Uri(Path.GetFullPath(path)).AbsoluteUri;
        }
    }

    /// <summary>服务端动态配置 "Hotfix" 的内容</summary>
    [Serializable]
    public class HotfixData
    {
        public List<HotfixConfig> configs = new List<HotfixConfig>();
    }

    [Serializable]
    public class HotfixConfig
    {
        public int versionCode;
        public bool rollback;
    }

    /// <summary>
    /// 全局对象: 初始化后的 SDK 与启动时读到的热更信息
    /// </summary>
    public static class Global
    {
        public static ISdk sdk;
        public static HotfixData hotfixData;
    }

    public interface ISdk
    {
    }
}
