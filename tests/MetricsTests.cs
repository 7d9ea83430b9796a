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
        public void EventsGoOutOnlyWhileTheUserIsOptedInOneLinePerCall()
        {
            WRITEitMetricsManager metrics = WRITEitMetricsManager.Instance;
            string beforeOptIn = Guid.NewGuid().ToString(), afterOptIn = Guid.NewGuid().ToString();

            metrics.DisableMetrics(false);
            metrics.LogObjectClick(beforeOptIn, Metrics.DeviceMode.Desktop);
            Assert.False(metrics.IsEnabled);
            metrics.EnableMetrics(false);
            metrics.LogPenMenuClick(Metrics.SettingControlName.Ink_Tool_Color.ToString(), afterOptIn, Metrics.DeviceMode.Tablet);

            string log;
            using (StreamReader reader = new StreamReader(new FileStream(DesktopLogger.LogFilePath, FileMode.Open, FileAccess.Read, FileShare.ReadWrite)))
            {
                log = reader.ReadToEnd();
            }
            Assert.DoesNotContain(beforeOptIn, log);
            string[] sent = log.Split(new[] { afterOptIn }, StringSplitOptions.None);
            Assert.Equal(2, sent.Length);
            Assert.EndsWith("Metrics event PenMenuClick: SettingControlName=Ink_Tool_Color, Value=", sent[0]);
            Assert.StartsWith(", DeviceMode=Tablet" + Environment.NewLine, sent[1]);
        }
    }
}
