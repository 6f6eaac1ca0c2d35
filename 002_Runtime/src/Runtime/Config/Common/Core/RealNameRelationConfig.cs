using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 实名关联配置
    /// </summary>
    [Serializable]
    [Preserve]
    public class RealNameRelationConfig
    {
        /// <summary>
        /// 授权登录链路
        /// </summary>
        [Preserve]
        [JsonProperty("loginSdkType")]
        [ConfigLabelText("登录方式")]
        public UniversalSdkType LoginSdkType;

        /// <summary>
        /// 实名信息来源策略
        /// </summary>
        [JsonProperty("realNameSourcePolicy")]
        [Preserve]
        [ConfigLabelText("实名信息来源策略")]
        public RealNameSourcePolicy RealNameSourcePolicy;

        /// <summary>
        /// 实名信息校验策略
        /// </summary>
        [Preserve]
        [JsonProperty("realNameVerifyPolicy")]
        [UnityEngine.Serialization.FormerlySerializedAs("RealNameVerifyPolicy")]
        [ConfigLabelText("实名信息校验策略")]
        public RealNameCheckPolicy realNameCheckPolicy;
    }
}
