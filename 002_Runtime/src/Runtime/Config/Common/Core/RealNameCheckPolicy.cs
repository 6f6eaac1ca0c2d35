using Newtonsoft.Json;
using Newtonsoft.Json.Converters;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 实名信息来源策略
    /// </summary>
    [Preserve]
    [JsonConverter(typeof(StringEnumConverter))]
    public enum RealNameCheckPolicy
    {
        /// <summary>
        /// 使用SDK默认的弹窗UI
        /// </summary>
        LocalClient,

        /// <summary>
        /// 使用SDK默认的弹窗UI + 越南OPT功能
        /// </summary>
        LocalClientVietnam,

        /// <summary>
        /// 使用服务器实名认证（中国实名）判断年龄
        /// </summary>
        BraroNiaServerChina,
        
        /// <summary>
        /// 使用服务器实名认证（越南实名）判断年龄
        /// </summary>
        BraroNiaServerVietnam,
    }
}
