/*
 * Account agent config that adds the Unity agent choice to AgentConfig and exposes it as the
 * base's unityAgentEnum. Empty builds a config with every platform set to None or Unspecified and
 * a PC SDK list of one None entry.
 */
using System;
using System.Collections.Generic;
using CoreKit.Agent;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Serialization;

namespace CoreKit.Config
{
    [Serializable]
    public class AccountAgentConfig : AgentConfig
    {
        /// <summary>
        /// FormerlySerializedAs lets data saved under the old "_unityAgent" name load into this
        /// field. JsonProperty includes it in JSON.
        /// </summary>
        [JsonProperty]
        [SerializeField][ConfigPropertyOrder(9)][FormerlySerializedAs("_unityAgent")]
        [ConfigLabelText("Unity Agent")]
        public UnityAccountAgent unityAgent;

        public override Enum unityAgentEnum => this.unityAgent;

        /// <summary>
        /// Each access returns a new instance, so changing it does not affect other callers.
        /// </summary>
        public static AccountAgentConfig Empty
        {
            get
            {
                return new AccountAgentConfig()
                {
                    unityAgent = UnityAccountAgent.Unspecified,
                    androidAgent = new AndroidAgentInfo()
                    {
                        androidAgent = AndroidAgentType.None,
                    },
                    iOSAgent = new IOSAgentInfo()
                    {
                        iOSAgent = IOSAgentType.None
                    },
                    pcSdks = new List<PCAgentInfo>()
                    {
                        new PCAgentInfo()
                        {
                            pcAgent = PCAgentType.None
                        }
                    }
                };
            }
        }
    }
}
