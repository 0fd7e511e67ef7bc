namespace ScreenRecorderPlus.EasyPay.LySDK
{
    /// <summary>
    /// 登录的参数Json模型
    /// </summary>
    public class LoginParamJsonModel
    {
        
        /// <summary>
        /// 商户号
        /// </summary>
        public string mchId { get; set; }

        /// <summary>
        /// 应用Id
        /// </summary>
        public string appid { get; set; }

        /// <summary>
        /// 获取到的key
        /// </summary>
        public string key { get; set; }

        /// <summary>
        /// Copies mchId, appid and key from LyHelp when built. Later changes to LyHelp do not
        /// affect an existing instance.
        /// </summary>
        public LoginParamJsonModel()
        {
            appid = LyHelp.AppId;
            mchId = LyHelp.MchId;
            key = LyHelp.Key;
        }


    }
}
