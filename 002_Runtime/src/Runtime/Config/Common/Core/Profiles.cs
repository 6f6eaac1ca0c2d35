using Newtonsoft.Json;
using System;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// Profiles对象
    /// </summary>
    [Preserve]
    [Serializable]
    public class Profiles : IPasswordAuthSdkConfigProfiles
    {
        /// <summary>
        /// 绑定修改Phone对象
        /// </summary>
        [Preserve]
        [JsonProperty("phone")]
        [ConfigLabelText("绑定/修改手机号")]
        public ProfileField Phone;

        /// <summary>
        /// 绑定修改Email对象
        /// </summary>
        [Preserve]
        [JsonProperty("email")]
        [ConfigLabelText("绑定/修改邮箱")]
        public ProfileField Email;

        /// <summary>
        /// 绑定修改Password对象
        /// </summary>
        [Preserve]
        [JsonProperty("password")]
        [ConfigLabelText("修改密码")]
        public ProfileField Password;

        /// <summary>
        /// 绑定Google
        /// </summary>
        [Preserve]
        [JsonProperty("google")]
        [ConfigLabelText("绑定 Google 账号")]
        public ProfileField Google;

        /// <summary>
        /// 绑定Apple账号
        /// </summary>
        [Preserve]
        [JsonProperty("apple")]
        [ConfigLabelText("绑定 AppleID 账号")]
        public ProfileField Apple;

        /// <summary>
        /// 登出SDK
        /// </summary>
        [Preserve]
        [JsonProperty("logout")]
        [ConfigLabelText("支持登出")]
        public ProfileField LogOut;

        /// <summary>
        /// vn_logo
        /// </summary>
        [Preserve]
        [JsonProperty("vn_logo")]
        [ConfigLabelText("是否需要越南T3LOGO")]
        public ProfileField VNLogo;
    }
}
