using System;

namespace CoreKit.Config
{
    /// <summary>
    /// 标识这个属性将用来显示channel的Name
    /// </summary>
    [AttributeUsage(AttributeTargets.Field, Inherited = false, AllowMultiple = false)]
    public class ChannelNameGUIAttribute : Attribute
    {
    }
}
