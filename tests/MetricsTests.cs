/*
 * Checks that the metrics manager passes events on only while enabled. An event logged after
 * disabling must not reach the desktop log file, and one logged after enabling must. Each event
 * carries a fresh GUID so it can be found in a log that other runs also write to.
 */
using System;
using System.IO;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>The metrics manager's rules; its events reach the log through the metrics service stand-in.</summary>
    public class MetricsTests
    {
        [Fact]
        public void EventsGoOutOnlyWhileTheUserIsOptedIn()
        {
            WRITEitMetricsManager metrics = WRITEitMetricsManager.Instance;
            string beforeOptIn = Guid.NewGuid().ToString(), afterOptIn = Guid.NewGuid().ToString();

            metrics.DisableMetrics(false);
            metrics.LogObjectClick(beforeOptIn, Metrics.DeviceMode.Desktop);
            Assert.False(metrics.IsEnabled);
            metrics.EnableMetrics(false);
            metrics.LogPenMenuClick(Metrics.SettingControlName.Ink_Tool_Color.ToString(), afterOptIn, Metrics.DeviceMode.Tablet);

            string log;
            // ReadWrite sharing lets the file be opened even while the logger may still hold it
            // open for writing.
            using (StreamReader reader = new StreamReader(new FileStream(DesktopLogger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                log = reader.ReadToEnd();
            }
            Assert.DoesNotContain(beforeOptIn, log);
            Assert.Contains(afterOptIn, log);
        }
    }
}
