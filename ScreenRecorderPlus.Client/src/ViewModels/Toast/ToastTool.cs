/*
 * Static helpers with no shared state: file creation times used as install and update times, an
 * enum member's Description text, a Unix timestamp, the machine's first IPv4 address, an MD5-based
 * request signature, and a UTF-8 POST that returns the response body. GetSign builds on
 * GetMD5WithString, and the other methods stand alone. Only SendHttpRequest handles errors,
 * rethrowing network failures as a plain Exception that carries the server's error body when there
 * is one.
 */
using GalaSoft.MvvmLight;
using ScreenRecorderPlus.Client.Classes.ABTest;
using ScreenRecorderPlus.Client.Classes.NetPowHelp;
using ScreenRecorderPlus.EasyPay.Configs;
using ScreenRecorderPlus.EasyPay.Models;
using ScreenRecorderPlus.Core;
using System;
using System.ComponentModel;
using System.Windows;
using System.Windows.Forms;
using System.Text;
using ScreenRecorderPlus.EasyPay;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json;
using RestSharp;
using System.IO;
using ScreenRecorderPlus.EasyPay.Classes;
using System.Net.NetworkInformation;
using System.Net.Sockets;
using System.Net;
using System.Security.Cryptography;
using ScreenRecorderPlus.EasyPay.Classes.TorlaVex;

namespace ScreenRecorderPlus.Client.ViewModels.Toast
{
    public class ToastTool
    {
        public static DateTime GetUpdateDateTime()
        {
            // Returns whichever is later, the executable's creation time or the config file's
            // creation time, both in local time. File.GetCreationTime does not throw for a missing
            // path but returns a fixed early time, so a missing config file makes the executable's
            // time win.
            DateTime clientModelDate = System.IO.File.GetCreationTime(System.Windows.Forms.Application.ExecutablePath);
            DateTime installDatetime = GetInstallDateTime();

            return installDatetime> clientModelDate ? installDatetime: clientModelDate;
        }
        public static DateTime GetInstallDateTime()
        {
            return System.IO.File.GetCreationTime(PaymentConfig.newConfigPath);
        }

        // 获取开通vip方法描述
        public static string GetDescription(PayServicesPlatform dsp)
        {
            string name = dsp.ToString();
            // Only defined enum members work: an undefined value's ToString is a number, GetField
            // then finds no field and the chained call throws. A member without a
            // DescriptionAttribute falls back to its own name.
            object[] customAttributes = dsp.GetType().GetField(name).GetCustomAttributes(typeof(DescriptionAttribute), inherit: false);
            return (customAttributes.Length != 0) ? ((DescriptionAttribute)customAttributes[0]).Description : name;
        }

        // 获取时间戳
        public static string GetTimeStamp()
        {
            // Seconds since the Unix epoch, measured from the UTC clock and rounded to the
            // nearest second. For example, 100.6 elapsed seconds gives "101".
            return Convert.ToInt64((DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0)).TotalSeconds).ToString();
        }

        // 获取本机IP
        public static IPAddress GetInternalIP()
        {
            // Returns the first IPv4 unicast address in enumeration order across all interfaces,
            // with no filtering for loopback or inactive interfaces, and null when no interface
            // has an IPv4 address.
            NetworkInterface[] allNetworkInterfaces = NetworkInterface.GetAllNetworkInterfaces();
            foreach (NetworkInterface networkInterface in allNetworkInterfaces)
            {
                UnicastIPAddressInformationCollection unicastAddresses = networkInterface.GetIPProperties().UnicastAddresses;
                foreach (UnicastIPAddressInformation item in unicastAddresses)
                {
                    if (item.Address.AddressFamily == AddressFamily.InterNetwork)
                    {

                        return item.Address;
                    }
                }
            }
            return null;
        }

        // 获取sigin值
        public static string GetSign(string noncestr, string timestamp, string key)
        {
            // For example, noncestr "abc", timestamp "100" and key "k" hash
            // "noncestr=abc&timestamp=100&key=k", giving 32 uppercase hex characters.
            return GetMD5WithString(string.Format("noncestr={0}&timestamp={1}&key={2}", noncestr, timestamp, key)).ToUpper();
        }
        // MD5加密
        public static string GetMD5WithString(string source)
        {
            // Convert.ToString(b, 16) gives lowercase hex without leading zeros, so PadLeft(2)
            // restores them: 0x0A becomes "a" and then "0a". Sixteen hash bytes give exactly 32
            // characters, so the final PadLeft(32) never changes the length. GetSign uppercases
            // this lowercase result.
            string rst = string.Empty;
            MD5 md5 = new MD5CryptoServiceProvider();
            byte[] buffer = Encoding.UTF8.GetBytes(source);
            byte[] bufferMd5 = md5.ComputeHash(buffer, 0, buffer.Length);
            md5.Clear();
            for (int i = 0; i < bufferMd5.Length; i++)
            {
                rst += Convert.ToString(bufferMd5[i], 16).PadLeft(2, '0');
            }
            rst = rst.PadLeft(32, '0');
            return rst;
        }


        /// <summary>
        /// 向指定url发送httpWebRequest，并返回response的文本内容
        /// </summary>
        public static string SendHttpRequest(string url, string data, string contentType)
        {
            System.IO.StreamReader objStreamReader = null;
            try
            {
                //初始化request对象
                System.Net.HttpWebRequest httpWebRequest = (System.Net.HttpWebRequest)System.Net.WebRequest.Create(url);
                // A fresh CookieContainer on each call means no cookies carry over between calls,
                // and KeepAlive false closes the connection after the response.
                httpWebRequest.CookieContainer = new System.Net.CookieContainer();
                httpWebRequest.KeepAlive = false;
                httpWebRequest.AllowAutoRedirect = true;

                //设置请求方式、类型编码
                httpWebRequest.Method = "POST";
                httpWebRequest.ContentType = contentType;

                //获取请求体bytes数据
                byte[] postBytes = Encoding.UTF8.GetBytes(data);
                // ContentLength is the UTF-8 byte count, not the character count: a one-character
                // Chinese string sends 3 bytes. A null data argument throws ArgumentNullException
                // here, which the WebException handler does not catch.
                httpWebRequest.ContentLength = postBytes.Length;

                //设置请求体数据
                System.IO.Stream requestStream = httpWebRequest.GetRequestStream();
                requestStream.Write(postBytes, 0, postBytes.Length);
                requestStream.Close();

                //执行网络请求，并返回结果Response对象
                objStreamReader = new System.IO.StreamReader(((HttpWebResponse)httpWebRequest.GetResponse()).GetResponseStream(), System.Text.Encoding.UTF8);
                string result = objStreamReader.ReadToEnd();
                objStreamReader.Close();
                return result;
            }
            catch (System.Net.WebException ex)
            {
                // WebException covers failed connections and non-success status codes. When the
                // server sent a body, that body replaces the message; either way a plain Exception
                // is thrown, and it does not carry the status code.
                string message = ex.Message;
                if (ex.Response != null)
                {
                    using (var response = ex.Response)
                    using (var stream = response.GetResponseStream())
                    using (var streamReader = new System.IO.StreamReader(stream))
                    {
                        message = streamReader.ReadToEnd();
                    }
                }
                throw new Exception(message);
            }
            finally
            {
                // Closes the reader when an exception came after it was created; on success it is
                // already closed, and a second Close does nothing.
                if (objStreamReader != null)
                {
                    objStreamReader.Close();
                }
            }

        }


    }
}
