/*
 * Reports a counted function use to the payment server and copies the refreshed account back into
 * PaymentConfig.NPUser. It also opens the personal-center, retention and VIP windows, choosing
 * among them by PaymentConfig.ServicesPlatform, IsTorlavexService and IsVip. NPUser is the shared
 * state: the report needs it to be set first and otherwise returns without sending anything. The
 * window methods block on modal dialogs, except for the HandyControl dialogs, whose result task is
 * never awaited.
 */
#pragma warning disable 1591

using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;
using HandyControl.Tools.Extension;
using Newtonsoft.Json;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.ViewModels;
using ScreenRecorderPlus.EasyPay.ViewModels.Microsoft;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views;
using ScreenRecorderPlus.EasyPay.Views.Microsoft;
using ScreenRecorderPlus.EasyPay.Views.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views.ViewModels.TorlaVex;

namespace ScreenRecorderPlus.EasyPay
{
    public static partial class EasyPayHelper
    {
        /// <summary>
        /// Sends a signed JSON request to REDUCENumber_URL with purchasingType "times". When the
        /// reply holds a user object, it overwrites the in-memory user fields and rewrites the
        /// temp-folder login file.
        /// </summary>
        public static void FunctionNumReduceHttpSend(string functionId)
        {
            // The BaoYing platform overrides the caller's functionId before the null check, so on
            // that platform a null argument still sends the request.
            if (PaymentConfig.ServicesPlatform == PayServicesPlatform.BaoYing)
            {
                functionId = "01139";
            }
            if (PaymentConfig.NPUser == null)
            {
                return;
            }
            if (functionId == null)
            {
                return;
            }

            Dictionary<string, object> parameters = new Dictionary<string, object>
            {
                { "purchasingType", "times" },
                { "functionId", functionId },
                { "packageName", PaymentConfig.PACKAGE_NAME },
                { "accessToken", PaymentConfig.NPUser.accessToken }
            };
            // A dash-free Guid string is exactly 32 hex characters, so the Substring keeps the
            // whole value as the nonce.
            string nonce = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
            string timeStamp = Utils.GetTimeStamp();
            // The sign covers only the nonce, timestamp and KEY, computed by Utils.GetSign; the
            // other parameters are not part of it.
            string sign = Utils.GetSign(nonce, timeStamp, PaymentConfig.KEY);
            parameters.Add("noncestr", nonce);
            parameters.Add("timestamp", timeStamp);
            parameters.Add("sign", sign);

            Dictionary<string, string> head = new Dictionary<string, string>();
            head.Add("flavorName", "windows");
            head.Add("packagename", PaymentConfig.PACKAGE_NAME);
            head.Add("versioncode", PaymentConfig.Lantanex_AUTH_PackageVersionCode);
            // The header values travel as a nested object inside the JSON body, not as HTTP
            // headers.
            parameters.Add("head", head);

            string body = JsonConvert.SerializeObject(parameters);
            // The envelope's data field is read dynamically because the server may return either a
            // plain string or a user object.
            dynamic data = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(Utils.SendHttpRequest(PaymentConfig.REDUCENumber_URL, body, "application/json")).data;
            // A string payload means no usable user, so the method stops before touching NPUser.
            // Any other payload is re-serialized and parsed again as TorlaVexUserInfo.
            if (data is string)
            {
                data = null;
            }
            else
            {
                data = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(data.ToString());
            }
            if (data == null)
            {
                return;
            }

            PaymentConfig.NPUser.realUserId = (string)data.userId;
            PaymentConfig.NPUser.accessToken = (string)data.accessToken;
            // The explicit casts throw at runtime if a field is missing or has another type, which
            // can leave NPUser partly updated.
            PaymentConfig.NPUser.isVip = (bool)data.isR;
            PaymentConfig.NPUser.timeExpire = (string)data.timeExpire;
            // A null functions list leaves the previously stored functions in place rather than
            // clearing them.
            if (data.functions != null)
            {
                PaymentConfig.NPUser.functions = (Dictionary<string, string>[])data.functions;
            }

            Dictionary<string, string> loginInfo = new Dictionary<string, string>();
            loginInfo.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
            loginInfo.Add("accessToken", PaymentConfig.NPUser.accessToken);
            // Overwrites the login file in the temp folder with JSON holding only fakeUserId and
            // the new accessToken, despite the .xml extension.
            File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), JsonConvert.SerializeObject(loginInfo));
        }

        /// <summary>
        /// Opens one modal window owned by and centered on the given window. Only the
        /// Torlavex-branch personal center receives withoutLogin.
        /// </summary>
        public static void ShowPersonalCenterWindow(bool withoutLogin, System.Windows.Window window)
        {
            // Torlavex services and the uninstall case share the same branch; everything else gets
            // the Microsoft personal center.
            if (PaymentConfig.IsTorlavexService || IsUninstall)
            {
                // A LenovoIntermodal user who is not signed in is handed to the auto-login call,
                // and no window opens here.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal && PaymentConfig.NPUser == null)
                {
                    LYAutoLoginAsync(false, true);
                    return;
                }
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
                {
                    new PublicAccountLogin(window)
                    {
                        Owner = window,
                        WindowStartupLocation = WindowStartupLocation.CenterOwner
                    }.ShowDialog();
                    return;
                }
                new TorlaVexPersonalCenterWindow(withoutLogin)
                {
                    Owner = window,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                }.ShowDialog();
                return;
            }
            new MSPersonalCenterWindow
            {
                Owner = window,
                WindowStartupLocation = WindowStartupLocation.CenterOwner
            }.ShowDialog();
        }

        public static void UserLoginAsync() { }

        /// <summary>
        /// Builds product view models for the retention dialog, then shows it centered on screen.
        /// </summary>
        public static void ShowUninstallVipWindow()
        {
            try
            {
                List<TorlaVexVipProductItemViewModel> products = new List<TorlaVexVipProductItemViewModel>();
                // For products whose buyCount is 13, the displayed price is raised by this amount
                // when time remains or the platform is Huawei; for example, a price of 98 is shown
                // as ￥298.
                int priceIncrease = 200;
                TorlaVexProductResponse response = Utils.GetTorlaVexProductInfos(false);
                if (response != null && response.data != null)
                {
                    // Sorts by buyCount descending, but only the buyCount 13 item is handed to the
                    // window.
                    response.data = response.data.OrderByDescending(d => d.buyCount).ToList();
                    foreach (TorlaVexProductInfo info in response.data)
                    {
                        TorlaVexVipProductItemViewModel item = new TorlaVexVipProductItemViewModel { ThisProduct = info };
                        item.Price = "￥" + item.ThisProduct.price.ToString();
                        if (item.ThisProduct.buyCount == 13)
                        {
                            if (PaymentConfig.TimeRemaining > new TimeSpan(0L) || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei)
                            {
                                item.Price = "￥" + (item.ThisProduct.price + priceIncrease).ToString();
                            }
                        }
                        products.Add(item);
                    }
                }
                // FirstOrDefault passes null when no product has buyCount 13, including when the
                // product request returned nothing.
                new RetentionWindow(products.FirstOrDefault(p => p.ThisProduct.buyCount == 13))
                {
                    WindowStartupLocation = WindowStartupLocation.CenterScreen
                }.ShowDialog();
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// VIP users get an expiry tip; other users get the purchase UI for their platform.
        /// </summary>
        public static void ShowVipWindow()
        {
            if (IsVip)
            {
                VipInfoTip tip = null;
                if (PaymentConfig.IsTorlavexService)
                {
                    // Convert.ToDateTime returns DateTime.MinValue for a null string, so a missing
                    // NPUser or expiry date shows as 0001.01.01 instead of throwing.
                    tip = new VipInfoTip(Convert.ToDateTime(PaymentConfig.NPUser?.timeExpire).ToString("yyyy.MM.dd"));
                }
                // Outside the Torlavex service a VIP user sees nothing, because no tip is created.
                if (tip != null)
                {
                    tip.Owner = Application.Current.MainWindow;
                    tip.ShowDialog();
                }
                return;
            }

            if (PaymentConfig.IsTorlavexService)
            {
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
                {
                    ShowVideoLibrary?.Invoke();
                    // The dialog opens inside the host registered as MainWindow. Its result task
                    // is not awaited, so the method returns while the dialog is still open.
                    HandyControl.Controls.Dialog.Show<QHVipPurchaseBView>("MainWindow")
                        .Initialize<QHVipPurchaseBViewModel>(x => x.Source = "直接购买")
                        .GetResultAsync<bool>();
                    return;
                }
                // These listed platforms use the full Torlavex VIP window; any other Torlavex
                // platform falls through to the generic purchase dialog below.
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.Lenovo
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Huawei
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.YS2345
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.BaoYing
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QH360SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.SEM
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Tencent
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Qihu360
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.ScreenPlus
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.Onlinedown)
                {
                    TorlaVexVIPWindow vipWindow = new TorlaVexVIPWindow();
                    vipWindow.DataContext = new TorlaVexVIPWindowViewModel(vipWindow);
                    vipWindow.Owner = Application.Current.MainWindow;
                    vipWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
                    vipWindow.ShowDialog();
                    return;
                }
                ShowVideoLibrary?.Invoke();
                HandyControl.Controls.Dialog.Show<VipPurchaseBView>("MainWindow")
                    .Initialize<VipPurchaseBViewModel>(x => x.Source = "直接购买")
                    .GetResultAsync<bool>();
                return;
            }

            RevisonNewMSVipWindow msVipWindow = new RevisonNewMSVipWindow();
            msVipWindow.DataContext = new MSVipWindowViewModel(msVipWindow);
            msVipWindow.Owner = Application.Current.MainWindow;
            msVipWindow.WindowStartupLocation = WindowStartupLocation.CenterOwner;
            msVipWindow.ShowDialog();
            // The Microsoft VIP state is re-checked only when the window closes with DialogResult
            // true; a null or false result skips it.
            if (msVipWindow.DialogResult.GetValueOrDefault())
            {
                CheckMircoSoftVipState();
            }
        }
    }
}
