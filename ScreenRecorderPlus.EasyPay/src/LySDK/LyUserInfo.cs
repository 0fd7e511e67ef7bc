/*
 * Keeps the token, LenovoID and EvritraID of the signed-in user in one shared instance, created on
 * the first read of Instance; Clear nulls all three values but keeps the same instance, so
 * references held elsewhere stay valid.
 */
namespace ScreenRecorderPlus.EasyPay.LySDK
{
    public class LyUserInfo
    {
        private static LyUserInfo instance;

        /// <summary>
        /// Token值
        /// </summary>
        public string Token { get; set; }
        /// <summary>
        /// 联想lenvoid
        /// </summary>
        public string LenovoID { get; set; }
        /// <summary>
        /// 联运账户ID (EvritraID)
        /// </summary>
        public string EvritraID { get; set; }

        /// <summary>
        /// 获取实例
        /// </summary>
        public static LyUserInfo Instance
        {
            get
            {
                if (instance == null)
                {
                    instance = new LyUserInfo();
                }
                return instance;
            }
        }

        /// <summary>
        /// 清空所有
        /// </summary>
        public void Clear()
        {
            Token = null;
            LenovoID = null;
            EvritraID = null;
        }


    }
}
