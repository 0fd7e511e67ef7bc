/*
 * Drives what a non-VIP user sees: LimitToastViewModel's decline path, which needs a second click,
 * and PathUtils.GetFunctionOnces, which counts pay-per-use credits from PaymentConfig.NPUser.
 */
using System.Collections.Generic;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.ViewModels.Toast;
using ScreenRecorderPlus.EasyPay;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using Xunit;

namespace ScreenRecorderPlus.Tests.ClientMain
{
    /// <summary>The prompts a non-VIP user gets around a recording (the main window's LimitToast dialogs).</summary>
    [Collection("VendorServer")]
    public class PaywallPromptTests
    {
        /// <summary>
        /// Builds a user whose functions each carry only a useNumber, in the given order.
        /// </summary>
        private static TorlaVexUser UserWithUses(params string[] useNumbers)
        {
            var functions = new List<Dictionary<string, string>>();
            foreach (var n in useNumbers)
            {
                functions.Add(new Dictionary<string, string> { ["useNumber"] = n });
            }
            return new TorlaVexUser { functions = functions.ToArray() };
        }

        [Fact]
        public void DecliningToPayForALongRecordingTakesTwoClicks()
        {
            // Non-VIP, so ChanageLimitToastStyle sets the toast up for a user who has not paid.
            EasyPayHelper.IsVip = false;
            int closed = 0;
            var vm = new LimitToastViewModel { LimitType = LimitToastType.LimitDefault, CloseAction = () => closed++ };
            vm.ChanageLimitToastStyle();

            // The first click only relabels the left button and keeps the dialog open.
            vm.IknowCommand.Execute(null);
            Assert.Equal(0, closed);
            Assert.Equal("确定", vm.LeftBtnStr);

            // The second click closes the dialog once and leaves Result false.
            vm.IknowCommand.Execute(null);
            Assert.Equal(1, closed);
            Assert.False(vm.Result);
        }

        /// <summary>A leftover recording is kept without the VIP window when this is above 0.</summary>
        [Fact]
        public void PayPerUseCreditsCountOnlyForASignedInUserWithAPositiveFirstCount()
        {
            PaymentConfig.NPUser = null;
            Assert.Equal(0, PathUtils.GetFunctionOnces());
            PaymentConfig.NPUser = UserWithUses("0", "0");
            // Every count being 0 gives 0 credits.
            Assert.Equal(0, PathUtils.GetFunctionOnces());
            PaymentConfig.NPUser = UserWithUses("3", "5");
            // Only the first function's count is returned (3), not the sum with the second (5).
            Assert.Equal(3, PathUtils.GetFunctionOnces());
            // Reset, since NPUser is static and other tests read it.
            PaymentConfig.NPUser = null;
        }
    }
}
