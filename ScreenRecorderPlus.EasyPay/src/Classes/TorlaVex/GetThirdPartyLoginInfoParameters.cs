/*
 * Third-party login request carrying aliUserId and openId; sign, noncestr, timestamp and head
 * start null because it does not derive from LantanexRequestBaseModel.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class GetThirdPartyLoginInfoParameters
    {
        public string platformType { get; set; }
        public string aliUserId { get; set; }
        public string loginPlatform { get; set; }
        public string sign { get; set; }
        public string packageName { get; set; }
        public string timestamp { get; set; }
        public string noncestr { get; set; }
        public string openId { get; set; }
        public Head head { get; set; }
    }
}
