/*
 * Password login entry with settings for which account kinds may log in and register, whether the
 * login screen is forced, and whether fusion registration is on.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// Defaults hold whenever a field is absent from the JSON: phone-and-email for both login and
    /// register, and both switches off. GrantTypeConverter fills these from an object-form entry
    /// but writes back only the type name.
    /// </summary>
    [Serializable]
    [Preserve]
    public class PasswordAuthGrantType : IGrantType
    {
        /// <summary>
        /// 类型
        /// </summary>
        [Preserve]
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.PasswordAccount.ToString();

        /// <summary>
        /// 登录中心允许使用的账户类型
        /// </summary>
        [Preserve]
        [JsonProperty("allowLogin")]
        public PasswordAuthAccountType AllowLogin { get; set; } = PasswordAuthAccountType.PhoneAndEmail;

        /// <summary>
        /// SDK 登录中心 - 强制示登录账号界面
        /// </summary>
        [Preserve]
        [JsonProperty("forceLogin")]
        public bool ForceLogin { get; set; } = false;

        /// <summary>
        /// 登录中心允许注册的账户类型
        /// </summary>
        [Preserve]
        [JsonProperty("allowRegister")]
        public AllowRegister AllowRegister { get; set; } = new AllowRegister { AccountType = PasswordAuthAccountType.PhoneAndEmail };

        /// <summary>
        /// SDK 登录中心 - 登录时是否启用融合注册账号功能开关
        /// </summary>
        [Preserve]
        [JsonProperty("enableFusionAuth")]
        public bool EnableFusionAuth { get; set; } = false;
    }
}
