namespace ScreenRecorderPlus.EasyPay
{
    /// <summary>
    /// 特权状态
    /// </summary>
    public enum PrivilegeStatus
    {
        /// <summary>
        /// Same members as the PrivilegeStatus in the TorlaVex namespace, but a separate type.
        /// </summary>
        Loading,
        Suc,
        Fail,
    }
}
