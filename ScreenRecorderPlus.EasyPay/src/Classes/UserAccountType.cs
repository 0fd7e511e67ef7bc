namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// 账户类型
    /// </summary>
    public enum UserAccountType
    {
        /// <summary>
        /// 国服账户
        /// </summary>
        Nation,

        /// <summary>
        /// 微软账户
        /// </summary>
        Mircosoft
    }
}
