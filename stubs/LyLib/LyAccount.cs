// Stand-in for LyLib, the Lenovo sign-in SDK: no Lenovo account is ever signed in here, so the user
// info it answers is "not logged in" (no data).
namespace LyLib
{
    public class LyMember
    {
        public string OpenId { get; set; }
        public string Picture { get; set; }
    }

    public class LyUserData
    {
        public LyMember Member { get; set; }
    }

    public class LyUserInfoResponse
    {
        public int Code { get; set; }
        public string Message { get; set; }
        public LyUserData Data { get; set; }
    }

    public static class LyAccount
    {
        public static LyUserInfoResponse GetUserInfo()
        {
            return new LyUserInfoResponse { Code = 401, Message = "not logged in", Data = null };
        }
    }
}
