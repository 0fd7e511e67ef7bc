namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 登录方式
    /// </summary>
    public enum LoginType
    {
        /// <summary>
        /// 微信
        /// </summary>
        Wechat = 0,
        /// <summary>
        /// 支付宝
        /// </summary>
        Alipay = 1,
        /// <summary>
        /// 联想账户
        /// </summary>
        LenovoLY = 2,
        /// <summary>
        /// 联运账户 of another version
        /// </summary>
        EvritraLY = 3,
    }
}
