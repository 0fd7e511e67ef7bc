namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    /// <summary>
    /// LantanexRequestBaseModel fills this from PaymentConfig and sets flavorName to "windows".
    /// </summary>
    public class Head
    {
        public string versioncode { get; set; }
        public string packagename { get; set; }
        public string flavorName { get; set; }
    }
}
