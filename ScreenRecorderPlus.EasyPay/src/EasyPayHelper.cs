/*
 * Holds the payment module's shared static state (order number, A/B group strings, VIP flag, price
 * table, polling count) and the delegates the host assigns so this module can report purchases and
 * analytics events. CheckLoginState picks a login or VIP check from PaymentConfig.
 * CheckTorlaVexBuyState refreshes PaymentConfig.NPUser from the server, saves the user id and
 * token to a temp file, and reports a pay-once purchase when the user's functions changed. Setting
 * IsVip raises VipStatusChanged, so listeners stay in step with every write.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading.Tasks;
using System.Windows;
using GalaSoft.MvvmLight.Ioc;
using GalaSoft.MvvmLight.Messaging;
using GalaSoft.MvvmLight.Threading;
using LyLib;
using Newtonsoft.Json;
using QRCoder;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;
using ScreenRecorderPlus.EasyPay.Configs;
using static ScreenRecorderPlus.EasyPay.LySDK.LyHelp;
using ScreenRecorderPlus.EasyPay.ViewModels.TorlaVex;
using ScreenRecorderPlus.EasyPay.Views;

namespace ScreenRecorderPlus.EasyPay
{
	public static partial class EasyPayHelper
	{

		public static string OrderNo { get; set; }
		public static BDConvertType BDConvertType { get; set; }


        private static LYSDK_LOGIN_CALLBACK LOGIN_CALLBACK;


        private static LYSDK_LOGOUT_CALLBACK LOGOUT_CALLBACK;

        public static bool IsUninstall { get; set; }

		/// <summary>
		/// Called with buy count, price in hundredths of a yuan, the currency code "CNY", payment
		/// channel, order number and two flags. Every call in this file uses ?.Invoke, so leaving
		/// it unassigned just skips reporting.
		/// </summary>
		public static Action<int, int, string, string, string, bool, bool> ReportPurchase { get; set; }
		public static Action ContactUs { get; set; }
		public static Action<string> SendNewDataBuriedPoint { get; set; }
		public static Action<string> SendAddHeaderTorlaVex { get; set; }
		public static Action<BDConvertType, string> SendBDSemDelegate { get; set; }
		public static Action<string, string> SendCustomDataDelegate { get; set; }
		public static Action<string, string, string> SendSuccessPurchase { get; set; }
		public static Action<string, string, string, string, string, bool> SendCompletPoint { get; set; }


        public static Action LoginStatusChanged { get; set; }


        public static Action VipStatusChanged { get; set; }

		public static Action<bool> SixOneEightActionDelegate { get; set; }
		public static bool IsCanShowAction { get; set; }
		public static ProductInfoRenew OnceRenow { get; set; }
		public static Action ShowVideoLibrary { get; set; }

		public static string UsetRole
		{
			get { return userRole; }
			set { userRole = value;}
		}

		public static string AbRecordTrip
		{
			get { return abRecordTrip; }
			set {  abRecordTrip = value;}
		}

		public static string AbOnceLimit
		{
			get
			{
				return abOnceLimit;
			}
			set { abOnceLimit = value; }
		}

		public static string AbOnceTest
		{
			get { return abOnceTest;  }
			set { abOnceTest = value; }
		}

		public static string AbQHTest
		{
			get { return abQHTest; }
			set { abQHTest = value; }
		}

        public static string ABLenovoLimit
        {
            get { return aBLenovoLimit; }
            set { aBLenovoLimit = value; }
        }

		public static string AbLenovoVIPPrice
		{
			get { return abLenovoVIPPrice;}
			set { abLenovoVIPPrice = value; }
		}


        public static string RandomUserRole
        {
            get { return randomUserRole; }
            set { randomUserRole = value; }
        }
		public static string RandomActiveRole
		{
			get { return randomActiveRole; }
			set { randomActiveRole = value; }
		}

        public static string Double12ActiveRole
        {
            get { return double12ActiveRole; }
            set { double12ActiveRole = value; }
        }
        public static DateTime Double12EndTime
        {
            get { return double12EndTime; }
            set { double12EndTime = value; }
        }
		public static string ABNewVipRole
		{
			get { return abNewVipRole; }
			set { abNewVipRole = value; }
		}

		public static string ABLenovoNewVip
		{
			get { return _abLenovoNewVip; }
			set { _abLenovoNewVip = value; }
		}

		public static bool CannotSendPurchase { get; set; }
		public static bool OnceOmitSend { get; set; }
		public static bool CannotSendOncePurchase { get; set; }
		public static bool IsFirstEnterVIP { get; set; }
        public static int PriceType { get; set; }

		public static ABActiveModel ActiveModel
		{
			get { return activeModel; }
			set { activeModel = value; }
		}

		public static bool IsVip
		{
			get { return isVip; }
			set
			{
				isVip = value; 
                // Raised on every assignment, including one that repeats the current value, so
                // handlers must tolerate duplicate notifications.
                VipStatusChanged?.Invoke();
			}
		}
		public static Dictionary<string,object> AbPriceDic
		{
			get { return abPriceDic; }
			set { abPriceDic = value; }
		}
		public static int PollingTimes
		{
			get { return pollingTimes; }
			set { pollingTimes = value; }
		}
		private static string userRole;
		private static string abRecordTrip;
		private static string abOnceLimit;
		private static string abOnceTest;
		private static string abQHTest;
        private static string aBLenovoLimit;
		private static string abLenovoVIPPrice;
        private static string randomUserRole;
		private static string randomActiveRole;
        private static string double12ActiveRole;
		private static string abNewVipRole;
		private static string _abLenovoNewVip;
		private static bool isVip = false;
		private static Dictionary<string,object> abPriceDic;
		private static int pollingTimes;


		/// <summary>
		/// Only the non-TorlaVex branch is awaited. The TorlaVex branches are called without await,
		/// so this task can complete before their work does.
		/// </summary>
		public static async Task CheckLoginState()
		{
			if (PaymentConfig.IsTorlavexService)
			{
                if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal)
                {
                    LYAutoLoginAsync(true, true);
                }
                else if (PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
                {

                    // QihuIntermodal currently takes the same path as the default branch.
                    CheckTorlaVexVipState();
                }
                else
                {
                    CheckTorlaVexVipState();
                }
            }
			else
			{
				await CheckMircoSoftVipState();
			}
		}


		/// <summary>
		/// Returns without doing anything when no user is logged in. Any exception, including a
		/// request or parse failure, is caught below. A network-error dialog is shown only when
		/// auto is false, so background checks fail silently.
		/// </summary>
		public static void CheckTorlaVexBuyState(TorlaVexVipProductItemViewModel SelectedProduct,bool auto = false)
		{
			try
			{
				if (PaymentConfig.NPUser == null)
				{
					return;
				}
				string timeExpWeb = PaymentConfig.NPUser.timeExpire;
				// Captured before the refresh so that UserNumberChange can compare the function
				// list from before the server call with the one after it. The list is replaced
				// only when the server returns a non-null one.
				var oldFunctions = PaymentConfig.NPUser.functions;
				Dictionary<string, string> tokenDelVipInfo = new Dictionary<string, string>
				{
					{ "packageName", PaymentConfig.PACKAGE_NAME },
					{ "accessToken", PaymentConfig.NPUser.accessToken }
				};
				// A GUID string is 36 characters; removing the 4 dashes leaves exactly 32, so
				// Substring keeps every hex digit.
				string noncestr = Guid.NewGuid().ToString().Replace("-", "").Substring(0, 32);
				string timestamp = Utils.GetTimeStamp();
				// The nonce, timestamp and resulting sign are all put in the request body. The key
				// itself is used only to compute the sign.
				string sign = Utils.GetSign(noncestr, timestamp, PaymentConfig.KEY);
				tokenDelVipInfo.Add("noncestr", noncestr);
				tokenDelVipInfo.Add("timestamp", timestamp);
				tokenDelVipInfo.Add("sign", sign);
				string param = JsonConvert.SerializeObject(tokenDelVipInfo);
				var url = PaymentConfig.TOKEN_URL;
				// Both intermodal platforms post to TORLAVEXLOGINURL; every other platform uses
				// TOKEN_URL.
				if (PaymentConfig.ServicesPlatform == PayServicesPlatform.LenovoIntermodal 
                    || PaymentConfig.ServicesPlatform == PayServicesPlatform.QihuIntermodal)
				{
					url = PaymentConfig.TORLAVEXLOGINURL;
                }
				var respV = Utils.SendHttpRequest(url, param, "application/json");
                var resDEschP = JsonConvert.DeserializeObject<TorlaVexLoginInfo>(respV);
				dynamic response = resDEschP.data;
                // data is dynamic. A string payload leaves response null, so the member reads that
                // follow throw and control moves to the catch block.
                if (response is string)
				{
                     response = null;
                }
                else
                {
                    // Any non-string payload is turned back into JSON text with ToString and
                    // parsed again as TorlaVexUserInfo.
                    response = JsonConvert.DeserializeObject<TorlaVexLoginInfo.TorlaVexUserInfo>(response.ToString());
                }
				PaymentConfig.NPUser.realUserId = response.userId;
				PaymentConfig.NPUser.accessToken = response.accessToken;
				PaymentConfig.NPUser.isVip = response.isR;
				PaymentConfig.NPUser.timeExpire = response.timeExpire;
				if (response.functions != null)
				{
					PaymentConfig.NPUser.functions = response.functions;
				}
                Dictionary<string, string> tempDic0 = new Dictionary<string, string>();
                tempDic0.Add("fakeUserId", PaymentConfig.NPUser.fakeUserId);
                tempDic0.Add("accessToken", PaymentConfig.NPUser.accessToken);
                string tempStr0 = JsonConvert.SerializeObject(tempDic0);
                // Overwrites the same temp file on each call. The content is JSON even though the
                // file name ends in .xml.
                File.WriteAllText(Path.Combine(Path.GetTempPath(), "recorderLoginInfo.xml"), tempStr0);
                // The server's isR flag decides VIP status. The non-VIP branch does not set IsVip
                // to false, so an earlier true value stays.
                if (response.isR)
				{
                    IsVip = true;
				}
				else
				{
					// SelectedProduct is used only on this non-VIP path. A null product throws
					// here and ends in the catch block.
					if (SelectedProduct.IsByOnce)
					{
						var newFunctions = PaymentConfig.NPUser.functions;
						if (UserNumberChange(oldFunctions, newFunctions))
						{
							// Converts to hundredths with truncation: a price of 28 gives 2800,
							// and 19.999 gives 1999.
							int price = (int)(SelectedProduct.ThisProduct.price * 100);
							OnceOmitSend = true;
							ReportPurchase?.Invoke(SelectedProduct.ThisProduct.buyCount, price, "CNY", PaymentConfig.SelectedPayment, PaymentConfig.OrderNumber, true, true);
							SendNewDataBuriedPoint?.Invoke("录屏-Vip页面-购买成功");
							SendBDSemDelegate?.Invoke(BDConvertType.DeepUse, PaymentConfig.OrderNumber);
						}
					}
				}
			}
			catch (Exception)
			{
				if (!auto)
				{
                    // CheckBeginInvokeOnUI runs the dialog on the UI thread, directly if the
                    // caller is already on that thread.
                    DispatcherHelper.CheckBeginInvokeOnUI(() =>
                    {
                        MesgBox.ShowDialog("网络错误，请稍后再试", Application.Current.MainWindow);
                    });
				}
			}

		}
	}
}
