/*
 * Shapes for WeChat login and the user-info exchange that follows it. WechatLoginJsonModel and
 * WXLoginResponse hold the same token fields. WechatUserInfoModel is a signed request carrying
 * openId and unionId, and LantanexWrapUserInfoJsonModel is a reply whose data is typed as
 * UserInfoJsonModel.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    // 微信登录api
    public class WechatLoginJsonModel
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string scope { get; set; }
        public string unionid { get; set; }
    }

    /// <summary>
    /// Deriving from LantanexRequestBaseModel gives each instance a head, nonce, timestamp and sign
    /// at construction. An openId or unionId set afterwards is not part of that sign.
    /// </summary>
    public class WechatUserInfoModel : LantanexRequestBaseModel
    {
        public string openId { get; set; }
        public string unionId { get; set; }
        /// <summary>
        /// Starts as "WX" and can be overwritten after construction.
        /// </summary>
        public string loginPlatform { get; set; } = "WX";
    }
    /// <summary>
    /// 用户信息接口
    /// </summary>
    public class UserInfoJsonModel
    {
        public string timeExpire { get; set; }
        public string timeStart { get; set; }
        public string mobile { get; set; }
        public bool isR { get; set; }
        /// <summary>
        /// This is nullable, so a reply without vipType reads as null rather than 0.
        /// </summary>
        public int? vipType { get; set; }
        public string accessToken { get; set; }
        public string userId { get; set; }
        public string unionId { get; set; }
        public bool isSync { get; set; }
        public string createDate { get; set; }
        public string outTradeNo { get; set; }
    }
    /// <summary>
    /// Wrapper whose data is typed as UserInfoJsonModel, unlike TorlaVexLoginInfo.
    /// </summary>
    public class LantanexWrapUserInfoJsonModel
    {
        public bool succ { get; set; }
        public int statusCode { get; set; }
        public string msg { get; set; }
        public UserInfoJsonModel data { get; set; }
        public long time { get; set; }
    }

    public class WXLoginResponse
    {
        public string access_token { get; set; }
        public int expires_in { get; set; }
        public string refresh_token { get; set; }
        public string openid { get; set; }
        public string scope { get; set; }
        public string unionid { get; set; }
    }
}
