/*
 * A ScriptableObject base for per-SDK build settings that pairs an SDK type with its gradle
 * dependency lines. Before a build, CacheConfigBeforeBuild loads one such asset per SDK type and
 * writes them all to a JSON file. GetConfig answers lookups from a static dictionary keyed by SDK
 * type.
 */
using System.Collections.Generic;
using System.IO;
using CoreKit.Extension;
using Newtonsoft.Json;
using Newtonsoft.Json.Serialization;
using UnityEngine;
using UnityEngine.Serialization;

namespace CoreKit.Config
{
    /// <summary>
    /// 声明构建包渠道中, 渠道所割接的需要构建的UnitySdk, 详细渠道的属性需要继承于此类, 参考Gradle/SdkConfigs内的Sdk具体例子
    /// </summary>
    public class UnitySdkConfig : ScriptableObject
    {        
        /// <summary>
        /// 当前渠道需要使用的Sdk类型, 查看您渠道接入单子里是否存在
        /// </summary>
        public UnitySdkType sdkType;
        
        /// <summary>
        /// 当前渠道需要使用的Sdk的Android平台gradle依赖, 格式例如: implementation 'com.badlogic:gdx-backend-android:1.5.1'
        /// </summary>
        [FormerlySerializedAs("customGradleDependencies")] 
        public List<string> gradleDependencies;
        
        private static Dictionary<UnitySdkType, UnitySdkConfig> SdkConfigsBuildCache = new Dictionary<UnitySdkType, UnitySdkConfig>();
 
        public static UnitySdkConfig GetConfig(UnitySdkType sdkType)
        {
            // TryGetValue leaves config null when the type has no entry, so callers receive null
            // instead of an exception.
            SdkConfigsBuildCache.TryGetValue(sdkType, out var config);
            return config;
        }

    
        private static string CachePath => "Assets/Scripts/Gradle";

        private static string CacheFile => $"{CachePath}/cached_unity_sdk_configs.json";


        /// <summary>
        /// 构建前的预处理逻辑
        /// </summary>
        public static void CacheConfigBeforeBuild()
        {
            Directory.CreateDirectory(CachePath);
            // Creates an empty cache file if it is absent, so the path exists even when no config
            // is found.
            if (!File.Exists(CacheFile))
            {
                File.WriteAllText(CacheFile, string.Empty);
            }
        
            var log = new System.Text.StringBuilder("\n");

            var configs = new Dictionary<UnitySdkType, UnitySdkConfig>();
            foreach (var sdkType in AssetBundleAssist.AllSdkTypes())
            {
                // The asset name is "gradle_config_" followed by the SDK type name passed through
                // FirstCharToLower. A missing asset, or one of another type, yields null and is
                // skipped.
                var config = AssetBundleAssist.LoadAsset($"gradle_config_{sdkType.ToString().FirstCharToLower()}") as UnitySdkConfig;
                if (config != null)
                {
                    configs[sdkType] = config;
                    log.AppendLine($"缓存Unity SDK配置: {sdkType}");
                }
            }

            // The file is rewritten only when at least one config loaded; otherwise it keeps its
            // earlier content, which is empty if the file was just created.
            if (configs.Values.Count > 0)
            {
                // Only the dictionary values are serialized, so the output is a JSON array.
                var content = JsonConvert.SerializeObject(configs.Values, Formatting.Indented,
                    new JsonSerializerSettings()
                    {
                        ConstructorHandling = ConstructorHandling.Default,
                        ContractResolver = new PrivateSetterResolver(),
                    });
                File.WriteAllText(CacheFile, content);
            }
        
            C.LogWarning($"{log}共计{configs.Values.Count}个Unity SDK配置被缓存。");
        }
    }
}
