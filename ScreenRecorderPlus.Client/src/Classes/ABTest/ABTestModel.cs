using System.Collections.Generic;

namespace ScreenRecorderPlus.Client.Classes
{
    /// <summary>
    /// One JSON model for two files: an A/B test entry of ScreenRecorderPlus-ABTest.json (isOpen,
    /// ab_config: group name to share) and the installer's download record source.vid (the SEM
    /// attributes). It sits in the namespace that ABTest and NetPowAnalysisHelp both see.
    /// </summary>
    public class ABTestModel
    {
        public string isOpen { get; set; }
        public List<Dictionary<string, string>> ab_config { get; set; }

        public string orginUrl { get; set; }
        public string qhclickid { get; set; }
        public string downExeName { get; set; }
        public string keywordId { get; set; }
        public string planid { get; set; }
        public string creativeid { get; set; }
        public string groupid { get; set; }
        public string pageVersion { get; set; }
    }
}
