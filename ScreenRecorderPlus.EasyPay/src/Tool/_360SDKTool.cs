/*
 * Wraps the 360 payment SDK: initialization with a fixed app environment, creation of QR code
 * orders, and a handler for payment status changes that reports the purchase, marks the event
 * handled and invokes PaySuccessAction.
 */
using RestSharp;
using SDK360Pay;
using SDK360Pay.Models;
using System;
using System.Threading.Tasks;

namespace ScreenRecorderPlus.EasyPay.Tool
{
    public class _360SDKTool
    {
        public static bool IsInitialize { get; set; }

        /// <summary>
        /// 360的SDK初始化验证
        /// </summary>
        public static void InitAsync()
        {
            // Starts Init on the thread pool without waiting, so IsInitialize reads false until
            // that task finishes.
            Task.Run(() => { return Init(); });
        }
        /// <summary>
        /// 支付成功后回调的数据
        /// </summary>
        public static Action<Sdk360PayStatusChangedEventArgs> PaySuccessAction { get; set; } = null;


        protected static RestClient restClient = new RestClient() { Timeout = 5000 };

        /// <summary>
        /// 初始化
        /// </summary>
        /// <returns></returns>
        public static bool Init()
        {

            // IsInitialize keeps whatever the SDK's Init returns, so a failed initialization
            // leaves it false.
            IsInitialize= Sdk360PayHelper.Init(new Sdk360Env { AppId = "YOUR_360_APP_ID", Qid = 0ul});
            return IsInitialize;
        }

        /// <summary>
        /// 创建支付二维码
        /// </summary>
        /// <param name="sdk360OrderRequest"></param>
        /// <returns></returns>
        public static Sdk360OrderResponse CreateQrcodeOrder(Sdk360OrderRequest sdk360OrderRequest)
        {
            return Sdk360PayHelper.CreateQrcodeOrder(sdk360OrderRequest);
        }


        /// <summary>
        /// 订单状态变更监听
        /// </summary>
        /// <param name="e"></param>
        public static async void Sdk360PayHelper_PayStatusChanged(Sdk360PayStatusChangedEventArgs e)
        {
            // Only the Paid, Finished and AlreadyFinished statuses count as success; every other
            // status leaves the event unhandled, and PaySuccessAction is not called.
            if (e.PayStatus == Sdk360PayStatus.Paid || e.PayStatus == Sdk360PayStatus.Finished || e.PayStatus == Sdk360PayStatus.AlreadyFinished)
            {
                Send360Purchase(e);
                Console.WriteLine("支付成功-权益已到账-" + e.OrderContext.OrderRequest.OrderId);
                e.Handled = true;
                PaySuccessAction?.Invoke(e);
            }
        }



        /// <summary>
        /// 上报数据给服务器
        /// </summary>
        /// <param name="e"></param>
        public static void Send360Purchase(Sdk360PayStatusChangedEventArgs e)
        {
        }
    }
}
