/*
 * Loads two JSON text assets from Resources and caches each in a static field on first use. The
 * game config gets a default for every field that is null. The built-in SDK settings hold channel
 * tags and string parameters. The queries in BuiltinSdkManager read these caches lazily, so the
 * first call pays for the load and deserialization. IsGooglePlay reads
 * SdkConfigManager.gameConfig, whose Distro the loader guarantees is non-null.
 */
using System.Collections.Generic;
using System.Linq;
using CoreKit.Config;
using Newtonsoft.Json;
using UnityEngine;

namespace CoreKit.Config
{
    /// <summary>
    /// 当前包的 SDK 配置. 读取 Resources 里的 "CoreKit/GameConfig" (GameConfig 的 JSON), 没有时使用默认发行通道.
    /// </summary>
    public static class SdkConfigManager
    {
        private static GameConfig _gameConfig;

        /// <summary>
        /// Load always returns a non-null object, so after the first access the cached config is
        /// returned without touching Resources again.
        /// </summary>
        public static GameConfig gameConfig => _gameConfig ??= Load();

        private static GameConfig Load()
        {
            var asset = Resources.Load<TextAsset>("CoreKit/GameConfig");
            // A missing asset and JSON that deserializes to null (such as the text "null") both
            // fall back to a fresh GameConfig.
            var config = (asset != null ? JsonConvert.DeserializeObject<GameConfig>(asset.text) : null) ?? new GameConfig();
            config.Id ??= "1";
            config.Version ??= Application.version;
            // Defaults replace only nulls, so a JSON that has a Distro but no GrantTypes keeps its
            // own Distro and gets an empty GrantTypes list.
            config.Distro ??= new DistroInfo { Id = "default", Name = "default" };
            config.Distro.GrantTypes ??= new List<IGrantType>();
            config.Distro.PayTypes ??= new List<IPayType>();
            config.Distro.AdditionalRules ??= new AdditionalRules();
            config.Distro.BuildConfig ??= new SdkConfigBuild();
            return config;
        }
    }
}

namespace Builtin.Sdk
{
    /// <summary>渠道标签</summary>
    public enum ChannelTag
    {
        ShowDebugLog,
        Polymerize,
        International,
    }

    /// <summary>
    /// 内置 SDK 信息: 平台, 渠道标签, 渠道参数. 标签与参数读自 Resources 里的 "CoreKit/BuiltinSdk" ({"tags":[],"params":{}}).
    /// </summary>
    public static class BuiltinSdkManager
    {
        private class Settings
        {
            public List<ChannelTag> tags = new List<ChannelTag>();
            public Dictionary<string, string> @params = new Dictionary<string, string>();
        }

        private static Settings _settings;

        private static Settings settings
        {
            get
            {
                if (_settings != null) return _settings;
                var asset = Resources.Load<TextAsset>("CoreKit/BuiltinSdk");
                // A key missing from the JSON keeps the field initializer's empty collection, so
                // HasTag and TryGetParams then find nothing.
                _settings = (asset != null ? JsonConvert.DeserializeObject<Settings>(asset.text) : null) ?? new Settings();
                return _settings;
            }
        }

        public static bool IsiOS() => Application.platform == RuntimePlatform.IPhonePlayer;

        public static bool IsGooglePlay() =>
            Application.platform == RuntimePlatform.Android &&
            SdkConfigManager.gameConfig.Distro.DeliveryPlatform == "GooglePlay";

        /// <summary>国内合规提示 (健康游戏忠告等): 非国际版渠道显示</summary>
        public static bool ShowMainlandCompliance() => !HasTag(ChannelTag.International);

        /// <summary>
        /// Contains is a linear scan of the list, and duplicate tags in the JSON make no
        /// difference.
        /// </summary>
        public static bool HasTag(ChannelTag tag) => settings.tags.Contains(tag);

        public static bool TryGetParams(string key, out string value) => settings.@params.TryGetValue(key, out value);
    }
}
