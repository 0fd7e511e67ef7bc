namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    /// <summary>
    /// Does not derive from LantanexRequestBaseModel, so sign, noncestr and timestamp start null.
    /// </summary>
    public class AccountCancellationParameters
    {
        public string sign { get; set; }
        public string packageName { get; set; }
        public string accessToken { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public Head head { get; set; }
    }
}
