namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 二维码支付状态
    /// </summary>
    public enum QrcodeState
    {
        /// <summary>
        /// 未扫码-等待扫码
        /// </summary>
        NotScanned =0,
        /// <summary>
        /// 已扫码-待支付
        /// </summary>
        ScannedWait=1,
        /// <summary>
        /// 已扫码-已支付，待确认
        /// </summary>
        ScannedConfirmed=2,
        /// <summary>
        /// 支付成功
        /// </summary>
        ScannedSuccess=3,
        /// <summary>
        /// 二维码已过期
        /// </summary>
        Expired=4,
        /// <summary>
        /// 撤销支付
        /// </summary>
        Cancel=5,
        /// <summary>
        /// 出现异常
        /// </summary>
        Error=99
    }
}
