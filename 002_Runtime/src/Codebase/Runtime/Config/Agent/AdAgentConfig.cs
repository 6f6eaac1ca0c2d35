/*
 * Ad agent config: a Unity agent choice like the account config, plus the list of ad slots that
 * agents search by adName.
 */
using System;
using CoreKit.Agent;
using Newtonsoft.Json;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Serialization;

namespace CoreKit.Config
{
    [Serializable]
    public class AdAgentConfig : AgentConfig
    {
        [JsonProperty]
        [SerializeField][ConfigPropertyOrder(9)][FormerlySerializedAs("_unityAgent")]
        [ConfigLabelText("Unity Agent")]
        public UnityAdAgent unityAgent;

        /// <summary>
        /// Lookups by adName use Find, which returns the first match, so a later entry with a
        /// duplicate name is never reached.
        /// </summary>
        [ConfigLabelText("广告位配置")] [ConfigPropertyOrder(-1)] public List<AdConfig> ads;
        
        public override Enum unityAgentEnum => this.unityAgent;

        /// <summary>
        /// Each access builds a new object. ads stays null, so the list must be created before
        /// slots are added.
        /// </summary>
        public static AdAgentConfig Empty
        {
            get
            {
                return new AdAgentConfig()
                {
                    unityAgent = UnityAdAgent.Unspecified,
                    androidAgent = new AndroidAgentInfo()
                    {
                        androidAgent = AndroidAgentType.None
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
                    },
                    
                };
            }
        }
    }
    
}
