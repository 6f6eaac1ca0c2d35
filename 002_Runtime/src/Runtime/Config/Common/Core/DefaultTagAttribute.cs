/*
 * Attaches base channel tags to enum members, as ChannelType does for some channels.
 */
using System;
using System.Collections.Generic;

namespace CoreKit.Config
{
    /// <summary>
    /// 发行通道支持的标签
    /// </summary>
    [AttributeUsage(AttributeTargets.Field)]
    public class DefaultTagAttribute : Attribute
    {
        public List<BaseChannelTag> channelTags;

        /// <summary>
        /// 标签
        /// </summary>
        /// <param name="tags">标签列表</param>
        public DefaultTagAttribute(params BaseChannelTag[] tags)
        {
            // The params array is copied into a new list, which is empty when no tags are passed.
            channelTags = new List<BaseChannelTag>(tags);
        }
    }
}
