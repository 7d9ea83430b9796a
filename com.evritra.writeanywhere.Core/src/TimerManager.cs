using System.Windows.Threading;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>Starts, stops and restarts timers; a null timer is left alone.</summary>
    public static class TimerManager
    {
        public static void StartTimerIfNotEnabled(DispatcherTimer timer)
        {
            if (null != timer && !timer.IsEnabled)
            {
                timer.Start();
            }
        }

        public static void StopTimer(DispatcherTimer timer)
        {
            if (null != timer && timer.IsEnabled)
            {
                timer.Stop();
            }
        }

        /// <summary>Starts the timer's interval over, so it ticks one full interval from now.</summary>
        public static void RefreshTimer(DispatcherTimer timer)
        {
            if (null != timer)
            {
                timer.Stop();
                timer.Start();
            }
        }
    }
}
