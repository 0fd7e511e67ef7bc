using ScreenRecorderPlus.EasyPay.Classes;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        private sealed partial class PurchaseContext
        {
            /// <summary>The plan the 360 order is made for.</summary>
            public PurchaseItem SelectedPurchaseItem { get; set; }
        }
    }
}
