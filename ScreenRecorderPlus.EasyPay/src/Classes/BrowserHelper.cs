using System;
using Microsoft.Web.WebView2.Core;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    public static class BrowserHelper
    {
        /// <summary>Whether the WebView2 runtime is installed, so the login page can use it.</summary>
        public static bool RuntimeIsInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (Exception)
            {
                return false;
            }
        }
    }
}
