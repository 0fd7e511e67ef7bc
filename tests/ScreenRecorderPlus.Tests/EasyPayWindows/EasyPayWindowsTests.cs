using System.Collections.Generic;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.ViewModels;
using Xunit;

namespace ScreenRecorderPlus.Tests.EasyPayWindows
{
    /// <summary>
    /// The non-UI rules of the EasyPay windows' view models. The purchase dialogs' plan and coupon
    /// rules, their orders and the log-outs end in a QR image or a window in the same method, which
    /// WPF-less test runs cannot load.
    /// </summary>
    public class EasyPayWindowsTests
    {
        [Fact]
        public void RetentionOfferPricesTheLifetimeOrTheQuarterlyPlan()
        {
            EasyPayHelper.ABEvritraNewVip = null;
            var products = new List<TorlaVexProductInfo>
            {
                new TorlaVexProductInfo { functionId = "0086", buyCount = 13, price = 198 },
                new TorlaVexProductInfo { functionId = "0088", buyCount = 12, price = 98 },
            };
            var vm = new RetainBTestViewModel { PriceResult = new TorlaVexProductResponse { data = products } };

            var lifetime = vm.CreatePurchaseItem();
            Assert.Equal("0086", lifetime.StoreID);
            Assert.Equal("68", lifetime.RealPrice);
            Assert.Equal("198-100-30 = ¥", vm.ExpressionFront);
            Assert.Equal(68, vm.LastPrice);

            // Group "b" is offered the quarterly plan, which this price list lacks at first.
            EasyPayHelper.ABEvritraNewVip = "b";
            try
            {
                Assert.Null(vm.CreatePurchaseItem());
                products.Add(new TorlaVexProductInfo { functionId = "0090", buyCount = 3, price = 48 });
                var quarterly = vm.CreatePurchaseItem();
                Assert.Equal("0090", quarterly.StoreID);
                Assert.Equal("28", quarterly.RealPrice);
                Assert.Equal("畅享三月", vm.ExpressionDesc);
            }
            finally
            {
                EasyPayHelper.ABEvritraNewVip = null;
            }
        }
    }
}
