using System;
using System.Timers;

namespace ScreenRecorderPlus.EasyPay.Classes
{
    /// <summary>
    /// The one-day offer of the purchase dialogs: it runs for 24 hours from the first VIP page visit
    /// ("vippage_lasttime"), and CountdownTask reports the time left once a second.
    /// </summary>
    public static class CountdownHelper
    {
        private static Timer timer;

        public static event Action<TimeSpan> CountdownTask;

        public static void StartTimer()
        {
            if (timer != null)
            {
                return;
            }
            timer = new Timer(1000);
            timer.Elapsed += (s, e) => CountdownTask?.Invoke(TimeLeft(UserConfigureHelper.GetRegistryKeyValue("vippage_lasttime")?.ToString(), DateTime.Now));
            timer.Start();
        }

        /// <summary>Time left of the day that began at firstVisit; zero once it is over or unknown.</summary>
        public static TimeSpan TimeLeft(string firstVisit, DateTime now)
        {
            if (!DateTime.TryParse(firstVisit, out DateTime start))
            {
                return TimeSpan.Zero;
            }
            TimeSpan left = start.AddDays(1) - now;
            return left > TimeSpan.Zero ? left : TimeSpan.Zero;
        }
    }
}
