using System;
using UnityEngine.Scripting;

namespace CoreKit.Config
{
    /// <summary>
    /// 标识这个属性是channel的tag
    /// </summary>
    [AttributeUsage(AttributeTargets.Enum)]
    public class ChannelTagAttribute : Attribute
    {
    }

    /// <summary>
    /// 基础Tag类型
    /// </summary>
    [ChannelTag]
    public enum BaseChannelTag
    {
        /// <summary>
        /// 显示日志打印
        /// </summary>
        ShowDebugLog,
        Polymerize,
        International
    }
}
