/*
 * Describes one distribution channel as read from and written to JSON: its id and name, the login
 * and payment types, and nested settings for profiles, real-name checks, anti-addiction, privacy
 * policy, extra rules and build options. The login and payment lists hold interfaces, so each item
 * passes through GrantTypeConverter or PayTypeConverter, which pick the concrete class from its
 * type name. A channel that aggregates others carries a dictionary of sub-channels, and
 * IsBlendDistro reports that case from whether the dictionary exists.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 发行信息
    /// </summary>
    [Serializable]
    [Preserve]
    public class DistroInfo
    {
        /// <summary>
        /// 聚合渠道下的子发行通道 ID
        /// subDistroID = Id+"_"+SubChannelTag
        /// </summary>
        [ConfigLabelText("聚合渠道下的子发行通道")]
        [Preserve]
        [JsonProperty("subDistroIds")]
        public Dictionary<string, SubDistroInfo> SubDistroInfos;

        /// <summary>
        /// 发行通道ID
        /// </summary>
        [Preserve]
        [JsonProperty("id")]
        [ConfigLabelText("发行通道 ID")]
        public string Id;

        /// <summary>
        /// 发行通道显示名，打包及热更有部分通道名特殊用途
        /// </summary>
        [Preserve]
        [JsonProperty("name")]
        [ChannelNameGUI]
        [ConfigLabelText("发行通道名")]
        public string Name;

        /// <summary>
        /// 用于区分SDK类型，具体逻辑需要自定义，一般和channelId一样
        /// </summary>
        [Preserve]
        [JsonProperty("deliveryPlatform")]
        [ConfigLabelText("发行通道标识")]
        [EditableConfig]
        public string DeliveryPlatform;

        /// <summary>
        /// 授权登录类型
        /// </summary>
        [Preserve]
        [JsonProperty("grantTypes", ItemConverterType = typeof(GrantTypeConverter))]
        [Config.ConfigLabelText("登录方式")]
        public List<Config.IGrantType> GrantTypes;

        /// <summary>
        /// 支付类型
        /// </summary>
        [Preserve]
        [ConfigLabelText("支付方式")]
        [JsonProperty("payTypes", ItemConverterType = typeof(PayTypeConverter))]
        public List<Config.IPayType> PayTypes;

        /// <summary>
        /// 用户资料页 配置
        /// </summary>
        [Preserve]
        [ConfigLabelText("用户资料页")]
        [JsonProperty("profiles")]
        public Profiles Profiles;

        /// <summary>
        /// 实名配置
        /// </summary>
        [Preserve]
        [ConfigLabelText("实名配置")]
        [JsonProperty("realNameConfig")]
        public RealNameChannelConfig RealNameChannelConfig;

        /// <summary>
        /// 防沉迷配置
        /// </summary>
        [Preserve]
        [JsonProperty("antiAddictionConfig")]
        [ConfigLabelText("防沉迷配置")]
        public AntiAddictionChannelConfig AntiAddictionChannelConfig;

        /// <summary>
        /// 隐私协议设置（控制是否显示)。有些发行渠道的隐私协议需要在游戏私有文件，引擎没办法获知。
        /// </summary>
        [ConfigLabelText("隐私协议配置")]
        [JsonProperty("showPrivacyPolicy")]
        [Preserve]
        public PrivacyPolicyKind ShowPrivacyPolicy;

        /// <summary>
        /// 额外配置
        /// </summary>
        [Preserve]
        [ConfigLabelText("额外配置")]
        [JsonProperty("additionalRules")]
        public AdditionalRules AdditionalRules;

        /// <summary>
        /// 打包配置
        /// </summary>
        [Preserve]
        [ConfigLabelText("打包配置")]
        [JsonProperty("buildConfig")]
        public SdkConfigBuild BuildConfig;

        /// <summary>
        /// Method-style accessors over the BuildConfig field; the getter returns null when the JSON
        /// had no buildConfig and nothing set it.
        /// </summary>
        public SdkConfigBuild getSdkConfigBuild()
        {
            return this.BuildConfig;
        }

        public void setSdkConfigBuild(SdkConfigBuild value)
        {
            BuildConfig = value;
        }

        /// <summary>
        /// Only null means not blended: an empty subDistroIds object still becomes a dictionary and
        /// gives true, while a missing key leaves null and gives false.
        /// </summary>
        public bool IsBlendDistro()
        {
            return SubDistroInfos != null;
        }
    }
}
