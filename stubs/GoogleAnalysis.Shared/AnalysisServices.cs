// Stand-in for the GoogleAnalysis.Shared library (Google Analytics buried points): it keeps the events in
// memory instead of sending them.
using System.Collections.Generic;

namespace GoogleAnalysis.Shared
{
    public static class AnalysisServices
    {
        /// <summary>Each event kept: its name and the A/B group it was sent with (null when none).</summary>
        public static List<(string name, string group)> Events { get; } = new List<(string, string)>();

        public static void SendNewDataBuriedPoint(string name, string group = null)
        {
            lock (Events)
            {
                Events.Add((name, group));
            }
        }

        public static void SendSatisfaction(string result)
        {
            SendNewDataBuriedPoint(result);
        }
    }
}
