using System;
using System.Timers;
using GalaSoft.MvvmLight;

namespace ScreenRecorderPlus.Client.ViewModels.Tools.DoubleEleven
{
    /// <summary>
    /// The countdown of the promotion window: the time left until the activity ends, refreshed
    /// every second.
    /// </summary>
    public class DoubleElevenViewModel : ViewModelBase
    {
        private Timer timer;
        private DateTime endTime;

        private string remainingTime;
        public string RemainingTime
        {
            get { return remainingTime; }
            set { remainingTime = value; RaisePropertyChanged(() => RemainingTime); }
        }

        private bool isOver;
        public bool IsOver
        {
            get { return isOver; }
            set { isOver = value; RaisePropertyChanged(() => IsOver); }
        }

        /// <param name="activeType">The kind of activity the caller shows; the countdown is the same for all.</param>
        public void StartCutDown(DateTime startTime, DateTime endTime, int activeType)
        {
            this.endTime = endTime;
            timer?.Dispose();
            timer = new Timer(1000);
            timer.Elapsed += (s, e) => Tick(DateTime.Now);
            Tick(DateTime.Now);
            timer.Start();
        }

        private void Tick(DateTime now)
        {
            var left = endTime - now;
            if (left <= TimeSpan.Zero)
            {
                left = TimeSpan.Zero;
                IsOver = true;
                timer?.Stop();
            }
            RemainingTime = $"{left.Days}天{left.Hours:00}:{left.Minutes:00}:{left.Seconds:00}";
        }
    }
}
