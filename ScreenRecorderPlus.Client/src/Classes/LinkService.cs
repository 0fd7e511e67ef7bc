using System.Diagnostics;

namespace ScreenRecorderPlus.Client.Classes
{
    /// <summary>
    /// Opens a web address in the default browser.
    /// </summary>
    public class LinkService
    {
        public void Link(string url)
        {
            Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
        }
    }
}
