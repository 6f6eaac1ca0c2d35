/*
 * Built-in payment entry with Type preset to NativePay; GameConfig.Trim adds it when a channel
 * lists no payment types.
 */
using System;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    [Serializable]
    [Preserve]
    public class NativePaymentType : IPayType
    {
        /// <summary>
        /// 类型
        /// </summary>
        [Preserve]
        [JsonProperty("type")]
        public string Type { get; set; } = UniversalSdkType.NativePay.ToString();
    }
}
