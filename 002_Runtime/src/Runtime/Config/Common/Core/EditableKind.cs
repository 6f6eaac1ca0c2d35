using System;

namespace CoreKit.Config
{
    /// <summary>
    /// 可编辑类型 
    /// </summary>
    [Serializable]
    public enum EditableKind
    {
        /// <summary>
        /// 不可编辑
        /// </summary>
        Never,

        /// <summary>
        /// 可编辑
        /// </summary>
        Always,

        /// <summary>
        /// 只编辑一次
        /// </summary>
        Once,
    }
}
