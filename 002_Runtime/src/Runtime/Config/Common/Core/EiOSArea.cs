using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CoreKit.Config
{
    /// <summary>
    /// iOS 区服 
    /// </summary>
    [JsonConverter(typeof(StringEnumConverter))]
    public enum EiOSArea
    {
        /// <summary>
        /// 中国
        /// </summary>
        iOS_CN,

        /// <summary>
        /// 香港
        /// </summary>
        iOS_HK,

        /// <summary>
        /// 澳门
        /// </summary>
        iOS_MO,

        /// <summary>
        /// 台湾
        /// </summary>
        iOS_TW,

        /// <summary>
        /// 海外
        /// </summary>
        iOS_OverSea
    }
}
