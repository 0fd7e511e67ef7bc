using System.Threading.Tasks;
using ScreenRecorderPlus.EasyPay.Classes;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>A/B group of the pay-per-use limit ("b" = test group).</summary>
        public static string ABEvritraLimit { get; set; }

        /// <summary>A/B group of the new-VIP prices ("b" = test group).</summary>
        public static string ABEvritraNewVip { get; set; }

        /// <summary>The Lenovo intermodal order of the plan: its pay QR text in SuccessMessage.</summary>
        public static Task<PayResult> GetFenviTorModelCode(PurchaseItem SelectedPurchaseItem)
        {
            return CreateNPOrder(SelectedPurchaseItem);
        }

        /// <summary>The 360 pay order of the plan: its pay QR text in SuccessMessage.</summary>
        public static Task<PayResult> GetTorlavioModelCode(PurchaseItem SelectedPurchaseItem)
        {
            return new PurchaseContext { SelectedPurchaseItem = SelectedPurchaseItem }.GenerateOrder();
        }
    }
}
