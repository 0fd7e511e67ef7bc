/*
 * Asks wininet whether the machine reports an internet connection, and turns any exception from
 * the native call, such as the library failing to load, into false.
 */
using System;
using System.Runtime.InteropServices;

namespace ScreenRecorderPlus.EasyPay.LySDK
{
    /// <summary>
    /// 网络帮助类
    /// </summary>
    public class NetWorkHelp
    {
        [DllImport("wininet.dll")]
        private extern static bool InternetGetConnectedState(int Description, int ReservedValue);

        /// <summary>
        /// 是否可以连通外网
        /// </summary>
        /// <returns></returns>
        public static bool IsConnectInternet()
        {
            try
            {
                return InternetGetConnectedState(0, 0);
            }
            catch (Exception)
            {

                return false;
            }
        }

    }
}
