using Microsoft.Web.WebView2.Core;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// Tells whether the WebView2 runtime is there, so a login page can use it instead of WebBrowser.
    /// </summary>
    public static class BrowserHelper
    {
        public static bool RuntimeIsInstalled()
        {
            try
            {
                return !string.IsNullOrEmpty(CoreWebView2Environment.GetAvailableBrowserVersionString());
            }
            catch (WebView2RuntimeNotFoundException)
            {
                return false;
            }
        }
    }
}
