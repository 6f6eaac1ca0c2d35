/*
 * JSON-bound rule flags for a channel, each field mapped to a camelCase key, plus AllowRegister,
 * which says whether an account type may register. Preserve keeps the members through code
 * stripping so that reflection-based deserialization still finds them.
 */
using System;
using System.Collections.Generic;
using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Preserve]
    [Serializable]
    public class AdditionalRules
    {
        /// <summary>
        /// A bool whose key is absent from the JSON stays false, and the same holds for every flag
        /// here.
        /// </summary>
        [Preserve]
        [JsonProperty("showCloudInfoButton")]
        public bool ShowCloudInfoButton;

        [Preserve]
        [JsonProperty("shouldRealNameAuth")]
        public bool ShouldRealNameAuth;

        [Preserve]
        [JsonProperty("shouldAntiAddictionAuth")]
        public bool ShouldAntiAddictionAuth;

        [Preserve]
        [JsonProperty("shouldLinkPhoneNumber")]
        public bool ShouldLinkPhoneNumber;
        
        [Preserve]
        [JsonProperty("shouldLimitRegiste")]
        public bool ShouldLimitRegiste;
       
        /// <summary>
        /// Null when the key is absent.
        /// </summary>
        [Preserve]
        [JsonProperty("limitRegisteMsg")]
        public string LimitRegisteMsg;

        /// <summary>
        /// 是否允许用户修改名称 跳转至游戏内修改昵称的界面处理
        /// </summary>
        [Preserve]
        [JsonProperty("allowUserProfileModified")]
        public Dictionary<string, bool> AllowUserProfileModified;
        
        [Preserve]
        [JsonProperty("showPrivacyPolicy")]
        public bool ShowPrivacyPolicy;
        
        [Preserve]
        [JsonProperty("useComplexPasswordCheck")]
        public bool UseComplexPasswordCheck;
    }
    
    [Preserve]
    [Serializable]
    public class AllowRegister
    {
        /// <summary>
        /// Unlike AdditionalRules, these are properties. The JsonProperty names bind them to
        /// accountType, disabled and disabledWarning.
        /// </summary>
        [Preserve]
        [JsonProperty("accountType")]
        public PasswordAuthAccountType AccountType { get; set; }
        
        [Preserve]
        [JsonProperty("disabled")]
        public bool Disabled { get; set; }
        
        [JsonProperty("disabledWarning")]        
        [Preserve]
        public string DisabledWarning { get; set; }
    }
}
