/*
 * Lists the special-interface agents a channel can choose and wraps the choice in
 * SpecialAgentConfig. That class exposes the choice to shared code as a plain Enum and provides a
 * ready Empty instance.
 */
using System;
using CoreKit.Agent;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Serialization;

namespace CoreKit.Config
{
    /// <summary>
    /// 此枚举值用于特殊接口, 对应新后台账套管理里的特殊账套,同样此枚举值定义只允许新管理框架管理
    /// 可参考 SpecialAgentConfig 里的 unitySpecialSdkType 变量定义
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum UnitySpecialAgent
    {
        /// <summary>
        /// Members without RequireAndroid, such as this one and iOSSpecialAgent, declare no Android
        /// agent requirement.
        /// </summary>
        AndroidSpecialAgent,

        [RequireAndroid(AndroidAgentType.None)]
        EmptySpecialAgent,

        iOSSpecialAgent,

        [RequireAndroid(AndroidAgentType.GooglePlaySpecial)]
        GooglePlaySpecialAgent,

        [RequireAndroid(AndroidAgentType.TapTapSpecial)]
        TapTapSpecialAgent,
    }

    [Serializable]
    public class SpecialAgentConfig : AgentConfig
    {
        /// <summary>
        /// 初始化对应坐标
        /// Unity绑定变量，特殊接口标识类型，不同的渠道有不同的特殊接口
        /// </summary>
        [ConfigPropertyOrder(9)]
        [FormerlySerializedAs("_unityAgent")]
        [ConfigLabelText("Unity Agent")]
        [SerializeField]
        [JsonProperty]
        public UnitySpecialAgent unityAgent;

        /// <summary>
        /// Boxes unityAgent into System.Enum so code in the AgentConfig base can read the agent
        /// without knowing this enum type.
        /// </summary>
        public override System.Enum unityAgentEnum { get{ return this.unityAgent; }}

        /// <summary>
        /// Created once and shared by every caller, so changing its fields changes it for all of
        /// them.
        /// </summary>
        public static SpecialAgentConfig Empty { get; } = new SpecialAgentConfig()
        {
            unityAgent = UnitySpecialAgent.EmptySpecialAgent,
        };
    }
}
