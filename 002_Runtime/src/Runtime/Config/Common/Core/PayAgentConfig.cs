/*
 * Payment agent settings that expose the chosen UnityPayAgent through the base class's Enum-typed
 * unityAgentEnum.
 */
using System;
using Newtonsoft.Json;
using UnityEngine;

namespace CoreKit.Config
{
    [Serializable]
    public class PayAgentConfig : AgentConfig
    {
        /// <summary>
        /// UnityPayAgent的动态类型
        /// </summary>
        [JsonProperty]
        [ConfigPropertyOrder(9)]
        [ConfigLabelText("Unity Agent")]
        [SerializeField]
        [UnityEngine.Serialization.FormerlySerializedAs("_unityAgent")]
        public UnityPayAgent unityAgent;

        public override Enum unityAgentEnum => unityAgent;

        /// <summary>
        /// Each read builds a new instance, so changing one Empty never affects the next.
        /// </summary>
        public static PayAgentConfig Empty => new PayAgentConfig();
    }
}
