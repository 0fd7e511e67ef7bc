/*
 * Price request for the listed functionIds; sign, noncestr and timestamp start null and must be
 * set by the caller.
 */
namespace ScreenRecorderPlus.EasyPay.Classes.TorlaVex
{
    public class GetTorlaVexPricesModel
    {
        public string packageName { get; set; }
        public string noncestr { get; set; }
        public string timestamp { get; set; }
        public string sign { get; set; }
        public string[] functionIds { get; set; }
    }
}
