/*
 * Built-in login entry with Type preset to NativeAccount; GameConfig.Trim adds it when a channel
 * lists no login types.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    [Preserve]
    public class NativeAuthGrantType : IGrantType
    {
        /// <summary>
        /// 类型
        /// </summary>
        [Preserve]
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.NativeAccount.ToString();
    }
}
