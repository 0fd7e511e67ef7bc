using System.Windows.Media.Imaging;
using QRCoder;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    public static class QRCodeHelper
    {
        /// <summary>The QR code of the text, as an image the views can show.</summary>
        public static BitmapImage Code(string text)
        {
            using (var generator = new QRCodeGenerator())
            using (var data = generator.CreateQrCode(text, QRCodeGenerator.ECCLevel.M))
            using (var code = new QRCode(data))
            {
                return Utils.BitmapToBitmapImage(code.GetGraphic(10));
            }
        }
    }
}
