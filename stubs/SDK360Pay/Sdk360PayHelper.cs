// Stand-in for the 360 pay SDK (SDK360Pay). Billing stand-in: orders are kept in memory and stay unpaid;
// a pay status changes only when a test calls SetPayStatus.
using System;
using System.Collections.Concurrent;
using SDK360Pay.Models;

namespace SDK360Pay
{
    public class Sdk360Env
    {
        public string AppId { get; set; }
        public ulong Qid { get; set; }
    }

    public class Sdk360OrderRequest
    {
        public string OrderId { get; set; }
        public uint Amount { get; set; }
        public long OrderCreateTime { get; set; }
        public string UserId { get; set; }
        public string ProductId { get; set; }
        public string ProductDescription { get; set; }
        public string Attach { get; set; }
    }

    public class Sdk360OrderResponse
    {
        public int Errno { get; set; }
        public string QrCode { get; set; }
    }

    public enum Sdk360PayStatus
    {
        Unpaid,
        PayConfirm,
        PayConfirmed,
        Paid,
        Finished,
        AlreadyFinished
    }

    public class Sdk360PayStatusChangedEventArgs : EventArgs
    {
        public Sdk360PayStatus PayStatus { get; set; }
        public Sdk360OrderContext OrderContext { get; set; }
        public bool Handled { get; set; }
    }

    public static class Sdk360PayHelper
    {
        private static readonly ConcurrentDictionary<string, Sdk360OrderRequest> orders = new ConcurrentDictionary<string, Sdk360OrderRequest>();
        private static Sdk360Env env;

        public static event Action<Sdk360PayStatusChangedEventArgs> PayStatusChanged;

        public static bool Init(Sdk360Env sdkEnv)
        {
            env = string.IsNullOrEmpty(sdkEnv?.AppId) ? null : sdkEnv;
            return env != null;
        }

        /// <summary>Keeps the order (unpaid) and answers the text of its pay QR code.</summary>
        public static Sdk360OrderResponse CreateQrcodeOrder(Sdk360OrderRequest request)
        {
            if (env == null || string.IsNullOrEmpty(request?.OrderId) || request.Amount == 0)
            {
                return new Sdk360OrderResponse { Errno = 1 };
            }
            orders[request.OrderId] = request;
            return new Sdk360OrderResponse { Errno = 0, QrCode = $"sdk360pay://{env.AppId}/order/{request.OrderId}?amount={request.Amount}" };
        }

        /// <summary>Only a test calls this: it moves a known order to the given status and raises PayStatusChanged.</summary>
        public static bool SetPayStatus(string orderId, Sdk360PayStatus status)
        {
            if (orderId == null || !orders.TryGetValue(orderId, out var request))
            {
                return false;
            }
            PayStatusChanged?.Invoke(new Sdk360PayStatusChangedEventArgs { PayStatus = status, OrderContext = new Sdk360OrderContext { OrderRequest = request } });
            return true;
        }
    }
}

namespace SDK360Pay.Models
{
    public class Sdk360OrderContext
    {
        public Sdk360OrderRequest OrderRequest { get; set; }
    }
}
