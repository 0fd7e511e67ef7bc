using System.Collections.Generic;

namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    /// <summary>
    /// torlavex 用户信息
    /// </summary>
    public class TorlaVexUser
    {
        /// <summary>
        /// 账号id
        /// </summary>
        public string userId { get; set; }
        /// <summary>
        /// torlavex 用户token
        /// </summary>
        public string userIdToken { get; set; }
        public string fakeUserId { get; set; }
        public string realUserId { get; set; }
        /// <summary>
        /// torlavex 用户token
        /// </summary>
        public string accessToken { get; set; }
        public bool isVip { get; set; }
        public string timeExpire { get; set; }
        /// <summary>
        /// vip 类型
        /// </summary>
        public int? vipType { get; set; }
        /// <summary>
        /// torlavex功能
        /// </summary>
        public Dictionary<string, string>[] functions { get; set; }
    }
    /// <summary>
    /// data is typed as object, so any shape such as TorlaVexUserInfo has to be converted after
    /// deserializing. statusCode and time are strings here, while other wrappers use int and long.
    /// </summary>
    public class TorlaVexLoginInfo
    {
        public bool succ { get; set; }
        public string statusCode { get; set; }
        public string msg { get; set; }
        public object data { get; set; }
        public string errorData{ get; set; }
        public string time { get; set; }
        /// <summary>
        /// Nested shape that the data property does not reference by type.
        /// </summary>
        public class TorlaVexUserInfo
        {
            public string timeExpire { get; set; }
            public string useNumber { get; set; }
            public string timeStart { get; set; }
            public bool overdue { get; set; }
            public int expirationTime { get; set; }
            public string mobile { get; set; }
            public bool isR { get; set; }
            public string accessToken { get; set; }
            public string isNewUser { get; set; }
            public string userId { get; set; }
            public bool isSync { get; set; }
            public string createDate { get; set; }
            public Dictionary<string, string>[] functions { get; set; }
        }
    }
}
