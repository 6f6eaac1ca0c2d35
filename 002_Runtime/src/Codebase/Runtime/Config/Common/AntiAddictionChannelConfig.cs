/*
 * Per-channel anti-addiction settings read from JSON: on/off switches, an age limit, UI options
 * and related configs.
 */
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [System.Serializable]
    [Preserve]
    public class AntiAddictionChannelConfig
    {
        [ConfigLabelText("该渠道是否启用防沉迷功能")]
        [Preserve]
        [JsonProperty("isEnabled")]
        public bool isEnabled;
        
        [ConfigLabelText("是否启用适龄限制，开启后只有满足适龄限制年龄的用户才能进入游戏")]
        [Preserve]
        [JsonProperty("isEnableCADPA")]
        public bool isEnableCADPA;
        
        /// <summary>
        /// uint, so the age limit cannot be negative.
        /// </summary>
        [ConfigLabelText("适龄限制年龄")]
        [Preserve]
        [JsonProperty("cadpaAgeLimit")]
        public uint cadpaAgeLimit;
        
        [ConfigLabelText("是否使用调休模式,版号审核时可能会要求关闭，线上都开启")]
        [Preserve]
        [JsonProperty("useTiaoxiu")]
        public bool useTiaoxiu;
        
        [ConfigLabelText("防沉迷UI相关配置")]
        [Preserve]
        [JsonProperty("uiOption")]
        public AntiAddictionUIOption UIOption;
        
        /// <summary>
        /// When the key is absent, this keeps the bool default false. It has no Preserve attribute,
        /// unlike the others.
        /// </summary>
        [ConfigLabelText("防沉迷严格模式，默认开启")]
        [JsonProperty("isStrict")]
        public bool isStrict;
        
        [ConfigLabelText("防沉迷关联配置")]
        [Preserve]
        [JsonProperty("relationConfig")]
        public System.Collections.Generic.List<AntiAddictionRelationConfig> relationConfig;
        
    }
}
