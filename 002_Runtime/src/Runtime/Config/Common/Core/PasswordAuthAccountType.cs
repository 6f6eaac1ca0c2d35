namespace CoreKit.Config
{
    /// <summary>
    /// PasswordAuth 账户类型
    /// </summary>
    public enum PasswordAuthAccountType
    {
        /// <summary>
        /// 邮箱
        /// </summary>
        Email,

        /// <summary>
        /// 手机号
        /// </summary>
        Phone,

        /// <summary>
        /// 手机号或邮箱
        /// </summary>
        PhoneAndEmail,

        All
    }
}
