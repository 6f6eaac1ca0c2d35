/*
 * Holds one channel's real-name verification settings: an on switch, options for skipping,
 * changing and fetching from the network, a cache lifetime, UI button options, and a list of rules
 * keyed by login type.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// Each relationConfig entry pairs a login UniversalSdkType with a source policy and a check
    /// policy, so one channel can apply different real-name rules per login type. A missing list or
    /// UIOption stays null after deserialization, and missing booleans and cacheTtl stay false and
    /// 0.
    /// </summary>
    [Serializable]
    [Preserve]
    public class RealNameChannelConfig
    {
        /// <summary>
        /// 是否进入实名流程
        /// </summary>
        [Preserve]
        [JsonProperty("isEnabled")]
        [ConfigLabelText("该渠道是否启用实名功能")]
        public bool isEnabled;

        /// <summary>
        /// 是否允许跳过实名认证
        /// </summary>
        [Preserve]
        [JsonProperty("isAllowSkip")]
        [ConfigLabelText("是否允许跳过实名认证（仅越南实名有效）")]
        public bool isAllowSkip;
        
        /// <summary>
        /// 是否使用越南OPT功能
        /// </summary>
        [Preserve]
        [JsonProperty("openVnOpt")]
        [ConfigLabelText("越南OPT")]
        public bool openVnOpt;
        
        /// <summary>
        /// 是否允许修改实名
        /// </summary>
        [Preserve]
        [JsonProperty("isAllowChangeRealName")]
        [ConfigLabelText("是否允许修改实名")]
        public bool isAllowChangeRealName;

        /// <summary>
        /// 是否从云端获取实名信息
        /// </summary>
        [Preserve]
        [JsonProperty("isEnableNetConfig")]
        [ConfigLabelText("是否启用网络实名配置")]
        public bool isEnableNetConfig;
        /// <summary>
        /// 实名信息缓存有效时间（天数）
        /// </summary>
        [Preserve]
        [JsonProperty("cacheTtl")]
        [ConfigLabelText("实名信息缓存有效时间（天）")]
        public int cacheTtl;

        /// <summary>
        /// UI操作相关字段
        /// </summary>
        [Preserve]
        [JsonProperty("uiOption")]
        [ConfigLabelText("实名UI相关配置")]
        public RealNameUIOption UIOption;

        /// <summary>
        /// 获取实名信息，不同渠道不同规则
        /// </summary>
        [JsonProperty("relationConfig")]
        [Preserve]
        [ConfigLabelText("实名信息关联配置")]
        public List<RealNameRelationConfig> relationConfig;
    }
}
