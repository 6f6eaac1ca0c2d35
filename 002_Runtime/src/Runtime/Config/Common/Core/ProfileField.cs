using System;
using Newtonsoft.Json;

namespace CoreKit.Config
{
    /// <summary>
    /// Profiles子字段
    /// </summary>
    [Serializable]
    public class ProfileField
    {
        /// <summary>
        /// 是否可编辑
        /// </summary>
        [ConfigLabelText("是否可编辑")]
        [JsonProperty("editable")]
        public EditableKind Editable;

        /// <summary>
        /// 是否必填
        /// </summary>
        [ConfigLabelText("是否必填")]
        [JsonProperty("required")]
        public bool Required;

        /// <summary>
        /// 该字段是否在渠道登录时显示
        /// </summary>
        [JsonProperty("channelAllowed")]
        [ConfigLabelText("是否渠道登录时显示")]
        public bool ChannelAllowed;
    }
}
