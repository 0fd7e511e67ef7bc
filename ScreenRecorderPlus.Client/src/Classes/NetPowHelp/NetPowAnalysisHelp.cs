/*
 * Reports ad-conversion events to Baidu's OCPC API or 360's web-convert API, chosen by
 * PaymentConfig.ServicesPlatform, and forwards custom analytics events to NetPowAnalysisManager.
 * Attribution data comes from source.vid and DownExeName.txt under %AppData%\RecorderInstaller and
 * is turned into an ABTestModel by analyticalData. SendSEMAnalyData is the entry point: it loads
 * that model, then either builds, signs and posts a 360 payload through SendMsgToQH and
 * HttpQHRequest, or refreshes the token through GetBDToken before SendEventToBaidu posts.
 * Credentials sit in static SemHelp fields, which SetTokenOrSign fills and which are loaded lazily
 * when empty.
 */
using ScreenRecorderPlus.Client.Classes.ABTest.SemData;
using ScreenRecorderPlus.Client.Properties;
using ScreenRecorderPlus.EasyPay.Classes;
using ScreenRecorderPlus.EasyPay.Configs;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Management;
using System.Net;
using BDConvertType = ScreenRecorderPlus.EasyPay.BDConvertType;

namespace ScreenRecorderPlus.Client.Classes.NetPowHelp
{
    public class NetPowAnalysisHelp
    {
        /// <summary>
        /// Default value sent as "token" in Baidu payloads until GetBDToken overwrites it with
        /// SemHelp.config_token; SendEventToBaidu reads this field rather than SemHelp, so the
        /// refresh has to happen first.
        /// </summary>
        private static string token = "YOUR_BAIDU_OCPC_TOKEN"; //正式环境
        /// <summary>
        /// Endpoint that HTTPPostNormal posts the Baidu conversion JSON to, called from
        /// SendEventToBaidu.
        /// </summary>
        private static string baiduAPI = "https://ocpc.baidu.com/ocpcapi/api/uploadConvertData"; //正式环境
        private static string baiduSendAPI = "https://www.vendor-site.example/windows/pdfConverterTest/?bd_vid=YOUR_BD_VID"; //测试环境
        /// <summary>
        /// Endpoint for 360 conversion uploads; HttpQHRequest posts signed JSON here.
        /// </summary>
        private static string QHApi = "https://convert.dop.360.cn/uploadWebConvert";
        //下载推广数据转换事件加埋


        /// <summary>
        /// 数据模型
        /// </summary>
        /// <param name="type"></param>
        /// <param name="isActive">是否火山</param>
        /// <returns></returns>
        public static ABTestModel SendSEMAnalyData(BDConvertType type, bool isActive = false, string orderNo = "")
        {
            // Returns the attribution model and, as a side effect, reports the event to the
            // platform's ad API. isActive true suppresses the report, but the model is still
            // loaded. orderNo only matters for 360 ORDER events. On any platform other than
            // QH360_W or BD_W the files are not read and an empty model comes back.
            try
            {
                ABTestModel dataModel = new ABTestModel();
                if (ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.ServicesPlatform == EasyPay.Classes.TorlaVex.PayServicesPlatform.QH360_W)
                {
                    dataModel = GetDownFileData();
                    //发送事件
                    string QHtype = BDType2QH360Type(type);
                    // All three conditions must hold: the event maps to a 360 name (unmapped types
                    // give ""), the model carries a click id, and reporting is not suppressed.
                    if (!string.IsNullOrEmpty(QHtype) && !string.IsNullOrEmpty(dataModel.qhclickid) && !isActive)
                    {
                        SendMsgToQH(dataModel.qhclickid, QHtype, dataModel, orderNo);
                    }
                }
                else if (ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.ServicesPlatform == EasyPay.Classes.TorlaVex.PayServicesPlatform.BD_W)
                {
                    dataModel = GetDownFileData();
                    //发送百度数据
                    if (dataModel != null && !isActive)
                    {
                        if (!string.IsNullOrEmpty(dataModel.orginUrl)) //火山过来的不用发送事件
                        {
                            // Order matters here: GetBDToken copies SemHelp.config_token into the
                            // static token field that SendEventToBaidu serializes into the
                            // request.
                            GetBDToken(); //获取转换token
                            // The Baidu reply string is discarded; exceptions are already turned
                            // into text inside SendEventToBaidu.
                            SendEventToBaidu(dataModel.orginUrl, type);
                        }
                    }
                    return dataModel;
                }

                return dataModel;
            }
            catch (Exception ex)
            {
                // This is the fallback for any exception above. It returns a fresh model whose
                // only filled field is the installer name from DownExeName.txt, left unset when
                // that file is missing or empty.
                string fileName = "DownExeName.txt";
                string downDataDir = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RecorderInstaller"));
                string downFilePath = System.IO.Path.Combine(downDataDir, fileName);
                ABTestModel dataModel = new ABTestModel();
                if (File.Exists(downFilePath))
                {
                    string exeName = File.ReadAllText(downFilePath);
                    if (!string.IsNullOrEmpty(exeName))
                    {
                        dataModel.downExeName = exeName;
                    }
                }
                return dataModel;
            }
        }

        /// <summary>
        /// 内容枚举值的转换
        /// </summary>
        /// <param name="type"></param>
        /// <returns></returns>
        public static string BDType2QH360Type(BDConvertType type)
        {
            // Maps the four supported conversion types to 360 event names. Every other type yields
            // "", which SendSEMAnalyData treats as "do not send".
            string typeStr = "";
            switch (type)
            {
                case BDConvertType.NetPow_Register:
                    typeStr = "REGISTERED";
                    break;
                case BDConvertType.NetPow_MyRoomCretaeSucness: //我的直播间有创建成功后发送
                    typeStr = "ROLE_CREAT";
                    break;
                case BDConvertType.Netpow_DetailOrderCreated: //产生购买需求（下单）
                    typeStr = "ORDER";
                    break;
                case BDConvertType.NetPow_Order_Detail_Buttom_Added_Shoppingcart_Succeed://购物车按钮
                    typeStr = "CART_BUTTON";
                    break;
              
            }
            return typeStr;
        }
      

        /// <summary>
        /// 获取推广来源数据，从设备记录文件读取转换为ABTestModel
        /// </summary>
        /// <returns></returns>
        public static ABTestModel GetDownFileData()
        {
            // Both files live in %AppData%\RecorderInstaller. A missing source.vid yields an empty
            // model, while a present file whose JSON has no orginUrl yields null from
            // analyticalData. Any read or parse failure, including a missing DownExeName.txt, ends
            // in an empty model.
            try
            {
                string downDataDir = System.IO.Path.Combine(System.IO.Path.Combine(System.Environment.GetFolderPath(System.Environment.SpecialFolder.ApplicationData), "RecorderInstaller"));
                string fileName = "source.vid";
                string exeNameFileName = "DownExeName.txt";
                
                string filepath = System.IO.Path.Combine(downDataDir, fileName);
                //文件存在则读取文件内容
                if (System.IO.File.Exists(filepath))
                {
                    string json = System.IO.File.ReadAllText(filepath);
                    string exeName = File.ReadAllText(Path.Combine(downDataDir, exeNameFileName));
                    return analyticalData(json, exeName);
                }
                return new ABTestModel();
            }
            catch (Exception ex)
            {
                return new ABTestModel();
            }

        }


        /// <summary>
        /// 读取和修改360
        /// </summary>
        /// <returns></returns>
        public static ABTestModel GetQHDownFileData()
        {
            // Reads the same two files and parses them the same way as GetDownFileData, but with
            // no existence check or catch, so a missing file or bad JSON raises an exception to
            // the caller.
            string downDataDir = Path.Combine(Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "RecorderInstaller"));
            string fileName = "source.vid";
            string exeNameFileName = "DownExeName.txt";
            string filepath = Path.Combine(downDataDir, fileName);
            string json = File.ReadAllText(filepath);
            string exeName = File.ReadAllText(Path.Combine(downDataDir, exeNameFileName));
            return analyticalData(json,exeName);
        }

        /// <summary>
        /// 转换数据
        /// </summary>
        /// <param name="bdDownDtr"></param>
        /// <returns></returns>
        public static ABTestModel analyticalData(string bdDownDtr,string downExeName)
        {
            // Empty input returns null. Otherwise the JSON is deserialized with Newtonsoft and a
            // non-empty downExeName overrides the deserialized one. The model is returned only if
            // orginUrl is non-empty; for example, {"orginUrl":""} gives null.
            if (!string.IsNullOrEmpty(bdDownDtr))
            {
                var model = Newtonsoft.Json.JsonConvert
                  .DeserializeObject<ABTestModel>(bdDownDtr);
                if(!string.IsNullOrEmpty(downExeName))
                {
                    model.downExeName = downExeName;
                }
                if (!string.IsNullOrEmpty(model.orginUrl))
                {
                    return model;
                }
            }
            return null;
        }



        /// <summary>
        /// 对象转换json字符串
        /// </summary>
        /// <param name="obj"></param>
        /// <returns></returns>
        private static string ToJson(object obj)
        {
            // Hand-written serializer. A string is wrapped in double quotes, Dictionary<string,
            // object> and List<object> recurse, and null gives empty text. Anything else uses
            // ToString, so the int 5 emits 5 unquoted. Other collection types, such as
            // List<string>, fall into the ToString branch.
            string jsonstr = "";
            var str = obj as string;
            if (str != null)
            {
                jsonstr = string.Format("\"{0}\"", str);
            }
            else
            {
                var map = obj as Dictionary<string, object>;
                if (map != null)
                {
                    jsonstr = DictionaryToJson(map);
                }
                else
                {
                    var lst = obj as List<object>;
                    if (lst != null)
                    {
                        jsonstr = ListToJson(lst);
                    }
                    else if (obj == null)
                    {
                        jsonstr = "";
                    }
                    else
                    {
                        jsonstr = obj.ToString();
                    }
                }
            }
            return jsonstr;
        }
        /// <summary>
        /// list 转化为 字符串
        /// </summary>
        /// <param name="list"></param>
        /// <returns></returns>
        private static string ListToJson(List<object> list)
        {
            // Each element goes through ToJson, so nested dictionaries serialize inline; an empty
            // list gives [].
            IEnumerable<string> sn = list.Select(d => ToJson(d));
            return "[" + string.Join(",", sn) + "]";
        }



        /// <summary>
        /// 转换事件上报（百度开放平台）
        /// </summary>
        /// <param name="url">URL</param>
        /// <param name="type">类型</param>
        /// <returns></returns>
        public static string SendEventToBaidu(string url, BDConvertType type)
        {
            try
            {
                // Builds {"token": "<token>","conversionTypes": [{"logidUrl": "<url>","newType":
                // N}]}, where N is the enum's integer value. The inner dictionary is wrapped in
                // List<object> because ToJson only emits a JSON array for that exact type.
                var conversionTypes = new Dictionary<string, object>();
                conversionTypes.Add("logidUrl", url);
                conversionTypes.Add("newType", (int)type); //类型
                Dictionary<string, object> dict = new Dictionary<string, object>();
                dict.Add("token", token);
                dict.Add("conversionTypes", new List<object> { conversionTypes });
                return HTTPPostNormal(baiduAPI, ToJson(dict));
            }
            catch (Exception ex)
            {
                // Any exception, such as a failed connection while writing the body, comes back as
                // its ToString text instead of propagating.
                return ex.ToString();
            }
        }

        /// <summary>
        /// 字典格式化字符串
        /// </summary>
        /// <param name="dict"></param>
        /// <returns></returns>
        private static string DictionaryToJson(Dictionary<string, object> dict)
        {
            // Each entry becomes "key": value, with ToJson applied to the value; the string.Join
            // over a one-element array returns that element unchanged. For example, a and "x" plus
            // b and 2 give {"a": "x","b": 2}.
            var entries = dict.Select(d =>
                string.Format("\"{0}\": {1}", d.Key, string.Join(",", new string[] { ToJson(d.Value) })));
            return "{" + string.Join(",", entries) + "}";
        }

        /// <summary>
        /// 发送Post请求
        /// </summary>
        /// <param name="url"></param>
        /// <param name="jsonStr"></param>
        /// <returns></returns>
        private static string HTTPPostNormal(string url, string jsonStr)
        {
            // The body is written outside the try, so connection errors while opening the request
            // stream propagate to the caller; only WebExceptions from GetResponse are handled
            // below.
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            var data = System.Text.Encoding.UTF8.GetBytes(jsonStr);
            request.ContentType = "application/json";
            request.ContentLength = data.Length;
            using (var stream = request.GetRequestStream())
            {
                stream.Write(data, 0, data.Length);
            }
            try
            {
                using var response = (HttpWebResponse)request.GetResponse();
                var result = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")).ReadToEnd();
                return result;
            }
            catch (WebException e)
            {
                // For an HTTP error status the WebException carries the server's response, whose
                // body is read and returned just like a success body.
                using var rsp = (HttpWebResponse)(e.Response);
                var result = new StreamReader(rsp.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")).ReadToEnd();
                return result;
            }
        }





        //获取百度转换token
        public static string GetBDToken()
        {
            try
            {
                // Loads account data only when no token is cached, then copies the SemHelp token
                // into the static token field. A failure returns "" and skips that copy.
                if (string.IsNullOrEmpty(SemHelp.config_token))
                {
                    SemHelp.GetLocationAccountData();
                }
                token = SemHelp.config_token;

                return token;
            }
            catch (Exception ex)
            {
                return "";
            }
        }

        #region 百度QH

        public static void SendMsgToQH(string qhclickid, string eventName, ABTestModel model, string orderNo = "")
        {
            // Without a click id nothing is built or posted.
            if (string.IsNullOrEmpty(qhclickid))
            {
                return;
            }
            // Payload shape: {"data": {"data_industry": "ocpc_ps_convert","data_detail":
            // {"qhclickid": ...,"event": ..., optional "trans_id"}}}.
            var conversionTypes = new Dictionary<string, object>();
            conversionTypes.Add("data_industry", "ocpc_ps_convert");
            var data_detail = new Dictionary<string, object>();
            data_detail.Add("qhclickid", qhclickid);
            data_detail.Add("event", eventName);
            // trans_id is added only for ORDER events with a non-empty order number, set to the
            // value Utils.GetMD5WithString returns for that number.
            if (!string.IsNullOrEmpty(eventName) && eventName.Equals("ORDER"))
            {
                if (!string.IsNullOrEmpty(orderNo))
                {
                    string trans_id = Utils.GetMD5WithString(orderNo);
                    data_detail.Add("trans_id", trans_id);
                }
            }

            conversionTypes.Add("data_detail", data_detail);
            HttpQHRequest(
                        new Dictionary<string, object> { { "data", conversionTypes } }, model);
        }

        /// <summary>
        /// 360 API请求
        /// </summary>
        /// <param name="dict"></param>
        /// <param name="model"></param>
        public static void HttpQHRequest(Dictionary<string, object> dict, ABTestModel model)
        {
            try
            {
                // Errors anywhere in this method, including HTTP failures, are swallowed; the
                // response is only written to the console.
                var request = (HttpWebRequest)WebRequest.Create(QHApi);
                request.Method = "POST";
                request.ContentType = "application/json;charset=utf-8";
                // Type 0 returns SemHelp.config_sign, sent as App-Key. Any other type returns
                // config_secret, which is prefixed to the body to form App-Sign.
                string sign = GetQH360Config(0);
                string appID = GetQH360Config(1);
                string jsonStr = ToJson(dict);
                //生成最终 sign
                string app_sign = Utils.GetMD5WithString(appID + jsonStr);
                request.Headers["App-Key"] = sign; //appkey
                request.Headers["App-Sign"] = app_sign; //app-sign
                var data = System.Text.Encoding.UTF8.GetBytes(jsonStr);
                request.ContentType = "application/json";
                request.ContentLength = data.Length;
                using (var stream = request.GetRequestStream())
                {
                    stream.Write(data, 0, data.Length);
                }
                using var response = (HttpWebResponse)request.GetResponse();
                var result
                    = new StreamReader(response.GetResponseStream(), System.Text.Encoding.GetEncoding("utf-8")).ReadToEnd();
                System.Console.WriteLine(result);
            }
            catch (Exception ex)
            {
            }
        }
        /// <summary>
        /// 设置token或者sign
        /// </summary>
        public static void SetTokenOrSign()
        {
            try
            {
                // Credentials are chosen by matching config keys as substrings of the stored
                // orginUrl. If several keys match, the last one enumerated wins, because each
                // match overwrites the fields.
                if (ScreenRecorderPlus.EasyPay.Configs.PaymentConfig.ServicesPlatform == EasyPay.Classes.TorlaVex.PayServicesPlatform.QH360_W)
                {
                    if (SemHelp.config_dic != null && SemHelp.SemDic != null)
                    {
                        // Expects config_dic["QH360Config"] to map URL fragments to dictionaries
                        // holding "sign" and "secret" strings. A missing key or a different shape
                        // throws, and the empty catch ends the method.
                        Dictionary<string, object> qHConfig = SemHelp.config_dic["QH360Config"] as Dictionary<string, object>;
                        string orginUrl = SemHelp.SemDic["orginUrl"] as string;
                        foreach (string key in qHConfig.Keys)
                        {
                            if (orginUrl.Contains(key))
                            {
                                Dictionary<string, object> value = qHConfig[key] as Dictionary<string, object>;
                                SemHelp.config_sign = value["sign"] as string;
                                SemHelp.config_secret = value["secret"] as string;
                                Console.WriteLine("360数据获取成");
                            }
                        }
                    }
                    
                }
                else
                {
                    if (SemHelp.config_dic != null && SemHelp.SemDic != null)
                    {
                        // BDConfig maps URL fragments directly to token strings. Unlike the 360
                        // branch, a SemDic without "orginUrl" is skipped instead of throwing.
                        Dictionary<string, object> qHConfig = SemHelp.config_dic["BDConfig"] as Dictionary<string, object>;
                        if (SemHelp.SemDic.ContainsKey("orginUrl"))
                        {
                            string orginUrl = SemHelp.SemDic["orginUrl"] as string;
                            foreach (string key in qHConfig.Keys)
                            {
                                if (orginUrl.Contains(key))
                                {
                                    SemHelp.config_token = qHConfig[key] as string;
                                    Console.WriteLine("百度数据获取成");
                                }
                            }
                        }


                    }
                    
                }
                
            }
            catch (Exception)
            {
               
            }


        }
        /// <summary>
        /// 获取签名和appid
        /// </summary>
        /// <returns></returns>
        public static  string GetQH360Config(int type)
        {
            try
            {
                // Loads account data lazily when the requested value is empty, then returns
                // whatever SemHelp holds, which may still be empty; exceptions give "".
                if (type == 0)
                {
                    if (string.IsNullOrEmpty(SemHelp.config_sign))
                    {
                        SemHelp.GetLocationAccountData();
                    }
                    return SemHelp.config_sign;
                }
                else
                {
                    if (string.IsNullOrEmpty(SemHelp.config_secret))
                    {
                        SemHelp.GetLocationAccountData();
                    }
                    return SemHelp.config_secret;
                }
            }
            catch (Exception)
            {
                return "";
            }
        }
        #endregion


        #region 埋点
        /// <summary>
        /// 正常数据
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="paramStr"></param>
        public static void SendCusctomTorlaVex(string eventName, string paramStr)
        {
            // Sends eventName with a single "state" parameter. Unlike the other reporters, this
            // one does not catch exceptions from ReportCustomEvent.
            var dickey1 = new List<KeyValuePair<string, object>>();
            dickey1.Add(new KeyValuePair<string, object>("state", paramStr));
            NetPowAnalysisUnite.NetPowAnalysisManager.ReportCustomEvent(eventName, dickey1);
        }


        /// <summary>
        /// 停止预览、播放 是的参数
        /// </summary>
        /// <param name="eventName"></param>
        /// <param name="paramStr1"></param>
        /// <param name="paramStr2"></param>
        public static void SendCustomPoints(string eventName,string paramStr1,string paramStr2)
        {
            try
            {
                // Parameters are reported as "audioFrame" and "currentFrame", in that order; any
                // exception is discarded.
                var dickey1 = new List<KeyValuePair<string, object>>();
                dickey1.Add(new KeyValuePair<string, object>("audioFrame", paramStr1));
                dickey1.Add(new KeyValuePair<string, object>("currentFrame", paramStr2));
                NetPowAnalysisUnite.NetPowAnalysisManager.ReportCustomEvent(eventName, dickey1);
            }
            catch (Exception)
            {
              
            }
        }
        #endregion




        /// <summary>
        /// 带参数2类
        /// </summary>
        /// <param name="eventName"></param>
        public static void SendDealTorlaVex(string eventName, string statue, string ActionType="",string EventStatus="",string FailReason="")
        {
            try {
                // "state" is always sent. ActionType, EventStatus and FailReason are appended in
                // that order, each only when non-empty, so a call with only statue sends one
                // parameter.
                var dickey1 = new List<KeyValuePair<string, object>>();
                dickey1.Add(new KeyValuePair<string, object>("state", statue));
                if(!string.IsNullOrEmpty(ActionType))
                {
                    dickey1.Add(new KeyValuePair<string, object>("ActionType", ActionType));
                }
                if (!string.IsNullOrEmpty(EventStatus))
                {
                    dickey1.Add(new KeyValuePair<string, object>("EventStatus", EventStatus));
                }
                if (!string.IsNullOrEmpty(FailReason))
                {
                    dickey1.Add(new KeyValuePair<string, object>("FailReason", FailReason));
                }
                NetPowAnalysisUnite.NetPowAnalysisManager.ReportCustomEvent(eventName, dickey1);

            }
            catch(Exception)
            {

            }
          
        }
    }
}
