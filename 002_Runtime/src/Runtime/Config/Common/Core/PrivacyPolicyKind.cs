namespace CoreKit.Config
{
    /// <summary>
    /// 隐私协议类型
    /// </summary>
    public enum PrivacyPolicyKind
    {
        /// <summary>
        /// 中国大陆
        /// </summary>
        ChinaMainland,

        /// <summary>
        /// 不显示隐私协议
        /// </summary>
        None,
    }
}
