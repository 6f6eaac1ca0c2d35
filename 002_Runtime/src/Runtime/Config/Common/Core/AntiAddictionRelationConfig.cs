using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 防沉迷关联配置
    /// </summary>
    [Serializable]
    [Preserve]
    public class AntiAddictionRelationConfig
    {
        /// <summary>
        /// 登录方式
        /// </summary>
        [Preserve]
        [ConfigLabelText("登录方式")]
        [JsonProperty("loginSdkType")]
        public UniversalSdkType LoginSdkType;

        /// <summary>
        /// 防沉迷策略
        /// </summary>
        [Preserve]
        [UnityEngine.Serialization.FormerlySerializedAs("AntiAddictionPolicy")]
        [ConfigLabelText("防沉迷策略")]
        [JsonProperty("antiAddictionPolicy")]
        public AntiAddictionCheckPolicy antiAddictionCheckPolicy;
    }
}
