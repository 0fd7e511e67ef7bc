using System;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// 二维码数据模型
    /// </summary>
    public class QRCodeModel
    {
        public PurchaseItem PurchaseItem { get; set; }
        
        /// <summary>
        /// Stays null until a result is assigned, because nothing here creates one.
        /// </summary>
        public PayResult PayResult { get; set; }
        
        /// <summary>
        /// 当前登录类型
        /// </summary>
        /// <value>The type of the current login.</value>
        public LoginType CurrentLoginType { get; set; }

        /// <summary>
        /// 创建时间
        /// </summary>
        /// <value>The creat time.</value>
        public DateTime CreatTime { get; set; }

        public bool IsReported { get; set; }

    }


    /// <summary>
    /// Setters are internal, so only code in this assembly can fill in a result; other assemblies
    /// can only read it.
    /// </summary>
    public class PayResult
    {

        public UserAccountType UserAccountType { get; internal set; }

        public bool IsSuccess { get; internal set; }

        public string SuccessMessage { get; internal set; }

        public string PurchaseOrder { get; internal set; }
    }

}
