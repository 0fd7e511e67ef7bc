using System.ComponentModel;

namespace ScreenRecorderPlus.EasyPay.Enums
{
    /// <summary>
    /// 登录状态
    /// </summary>
    public enum LoginStatus
    {
        /// <summary>
        /// Separate type from the TorlaVex LoginStatus. The same order gives the same numbers, 0 to
        /// 2.
        /// </summary>
        [Description("登陆中")]
        Loading,
        [Description("登陆成功")]
        Suc,
        [Description("登陆失败")]
        Fail,
    }
}
