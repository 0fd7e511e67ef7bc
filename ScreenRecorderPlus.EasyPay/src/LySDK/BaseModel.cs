using Newtonsoft.Json;
using TorlaVexZip.LySdk.ApiSign;
using System;
using System.Net.Http.Headers;
using System.Runtime.InteropServices;

namespace ScreenRecorderPlus.EasyPay.LySDK
{
    /// <summary>
    /// Lenovo模型基类
    /// </summary>
    public   class BaseModel
    {
        /// <summary>
        /// 商家号
        /// </summary>
        public string mchId { get; set; }

        /// <summary>
        /// 应用Appid
        /// </summary>
        public string appId { get; set; }

        /// <summary>
        /// 随机字符串,用于保证签名时效,不小于12位字符串
        /// </summary>
        public string nonce { get; set; }

        /// <summary>
        /// 时间戳,13位,精确到毫秒
        /// </summary>
        public string timestamp { get; set; }

        /// <summary>
        /// 版本号
        /// </summary>
        public string version { get; set; }

        /// <summary>
        /// 签名
        /// </summary>
        public string sign { get; set; }
        /// <summary>
        /// 签名类型，支持MD5和RSA2两种,签名类型和密钥类型要匹配，若签名类型是MD5,则自动使用 PropertyKey（默认MD5） ,若是RSA2,则自动使用 PropertyKey（默认RSA2）
        /// </summary>

        public string signType { get; set; }


        /// <summary>
        /// Fills the shared fields once, at construction, with signType RSA2 and version 1.0 by
        /// default. The nonce is a 32-character hex GUID, above the 12-character minimum. The 13
        /// passed to TimeHelper matches the 13-digit millisecond timestamp described above. A model
        /// kept for a while before sending carries its old timestamp.
        /// </summary>
        public BaseModel()
        {
            // mchId and appId are copied from LyHelp now, so later changes to LyHelp do not reach
            // this instance.
            mchId = LyHelp.MchId;
            appId = LyHelp.AppId;
            signType = "RSA2";
            version = "1.0";
            nonce = Guid.NewGuid().ToString("N");
            timestamp = TimeHelper.DtDateTime2Unix(DateTime.Now, 13).ToString();
        }
    }

    /// <summary>
    /// Does not derive from BaseModel, so it has no mchId, appId, nonce or sign of its own. It
    /// defaults to count 1, and realm is read from LyHelp.LenovoRealm when the instance is built.
    /// </summary>
    public class CreatePaymentModel
    {
        /// <summary>
        /// 用户Id, 当设备未登录时，userId为esm.lenovo_name[deviceId`:deviceName]。
        /// </summary>
        public string userId { get; set; }  
        /// <summary>
        ///   登录lenovoId时取的token ,activate为设备激活接口
        /// </summary>
        public string token { get; set; }
        /// <summary>
        /// 包名
        /// </summary>
        public string packageName { get; set; }
        /// <summary>
        /// 合作商订单号，合作商订单号和星云订单号两者需保证其一不为空
        /// </summary>
        public string partnerOrder { get; set; }
        /// <summary>
        /// 每个订单入口不同UI会有不同的funtionId
        /// </summary>
        public string functionId { get; set; }
        /// <summary>
        /// 产品名称
        /// </summary>
        public string productName { get; set; }
        /// <summary>
        /// 产品备注
        /// </summary>
        public string productDesc { get; set; }
        /// <summary>
        /// 传的数量，在搜狐云传制订的规则里，个数和套餐的订阅时长相乘
        /// </summary>
        public int count { get; set; } = 1;
        /// <summary>
        /// 订逄的时长
        /// </summary>
        public int vipLength { get; set; }
        /// <summary>
        /// 金额:元
        /// </summary>
        public double price { get; set; }
        /// <summary>
        /// 因为原价和优惠价差别要单独接一个字段，原价Json串：{"v":"",”p”："",c "":"CNY”}
        /// </summary>
        public string prices { get; set; }
        /// <summary>
        /// 系统软件安装日期:微软首先用yyyyMMdd，其它品牌
        /// </summary>
        public string installDate { get; set; }
        /// <summary>
        /// 购买类型：	购买类型：subcriptionw　：　自动续费，caft:按月付费，tfix:按年付费，zdxf：周期性付费月，zdxfn:周期性付费年，zdxfs:周期性赠送月，zdxfns:周期性赠送年，tempvip:临时性权益，null:null
        /// </summary>
        public string purchasingType { get; set; } = "subscrible";
        /// <summary>
        /// 来源域
        /// </summary>
        public string realm { get; set; } = LyHelp.LenovoRealm;
        /// <summary>
        /// 系统  跟domain对应(持久化存储)
        /// </summary>
        public string ver { get; set; }
    }

    /// <summary>
    /// Http请求返回的消息信息
    /// </summary>
    public class HttpMessageModel
    {
        /// <summary>
        /// 请求结果的状态码
        /// </summary>
        public string code { get; set; }
        /// <summary>
        /// 返回的数据
        /// </summary>
        public string data { get; set; }
        /// <summary>
        /// 返回的消息
        /// </summary>
        public string message { get; set; }
    }

    /// <summary>
    /// Reply of the order request. succ and statusCode are strings here, not bool or int.
    /// </summary>
    public class HttpPurchaseMessageModel
    { 
        /// <summary>
        /// 请求结果的状态码
        /// </summary>
        public string succ { get; set; }
        /// <summary>
        /// 返回的消息
        /// </summary>
        public string statusCode { get; set; }
        /// <summary>
        /// 返回的数据
        /// </summary>
        public OrderInfoModel data { get; set; }


        public string time { get; set; }

    }

    public class OrderInfoModel
    { 
        /// <summary>
        /// 订单号
        /// </summary>
        public string tradeNo { get; set; }

        /// <summary>
        /// 支付宝返回的订单信息
        /// </summary>
        public string tradeUrl { get; set; }


    }

}
