using Newtonsoft.Json;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// Profiles对象
    /// password授权登录里面同时实现了Phone、Email等
    /// </summary>
    [Preserve]
    public abstract class IPasswordAuthSdkConfigProfiles
    {
        /// <summary>
        /// 绑定修改Phone对象
        /// </summary>
        [Preserve]
        [JsonProperty("phone")]
        private ProfileField Phone;

        /// <summary>
        /// 绑定修改Email对象
        /// </summary>
        [Preserve]
        [JsonProperty("email")]
        private ProfileField Email;

        /// <summary>
        /// 绑定修改Password对象
        /// </summary>
        [Preserve]
        [JsonProperty("password")]
        private ProfileField Password;
    }
}
