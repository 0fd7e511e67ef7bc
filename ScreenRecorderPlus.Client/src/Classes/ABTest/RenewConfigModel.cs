using System.Collections.Generic;

namespace ScreenRecorderPlus.Client.Classes.ABTest
{
    /// <summary>
    /// The "renewType" entry of ScreenRecorderPlus-Renew.json.
    /// </summary>
    public class RenewConfigModel
    {
        public string isOpen { get; set; }
        public List<Dictionary<string, object>> renew_config { get; set; }
    }
}
