using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 实名信息关联配置
    /// </summary>
    [Preserve]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RealNameSourcePolicy
    {
        
        /// <summary>
        /// 使用三方渠道实名：母包已经接入的三方平台SDK提供的实名信息
        /// </summary>
        ThirdPartyChannel,


        /// <summary>
        /// 使用服务器实名：向后台获取实名信息
        /// </summary>
        BraroNiaServer,
        
        
        /// <summary>
        /// 使用越南实名：向越南后台获取实名信息
        /// </summary>
        BraroNiaServerVietnam,
    }
}
