/*
 * Checks that the settings singleton raises PropertyChanged for the finger rendering choice in two
 * cases: after a volatile value is set and reloaded, and after that value is set to null and
 * reloaded, which brings back the Windows Bezier default. The handler is detached in finally
 * because the singleton lives on past this test.
 */
using System.Collections.Generic;
using System.ComponentModel;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Xunit;

namespace WRITEit.Tests
{
    public class InkViewTests
    {
        [Fact]
        public void TheRenderersAreToldOfARenderingChoiceChangedAndOfItsReturnToTheDefault()
        {
            WASettings settings = WASettings.getInstance();
            List<string> changed = new List<string>();
            PropertyChangedEventHandler handler = (sender, e) => changed.Add(e.PropertyName);
            settings.PropertyChanged += handler;
            try
            {
                SettingsManager.Instance.Set(SettingsKey.FINGER_RENDERING_CHOICE, StrokeRenderingMethod.EVRITRA_SPEED, SettingsLocation.Volatile);
                SettingsManager.Instance.Reload();
                Assert.Equal(StrokeRenderingMethod.EVRITRA_SPEED, settings.StrokeRenderingMethodFinger);

                // Setting null leaves no volatile choice, so after the reload the property falls
                // back to its default.
                SettingsManager.Instance.Set<string>(SettingsKey.FINGER_RENDERING_CHOICE, null, SettingsLocation.Volatile);
                SettingsManager.Instance.Reload();
                Assert.Equal(StrokeRenderingMethod.PLATFORM_WINDOWS_BEZIER, settings.StrokeRenderingMethodFinger);
                // One notice per reload is expected, named by the settings key.
                Assert.Equal(new[] { "FINGER_RENDERING_CHOICE", "FINGER_RENDERING_CHOICE" }, changed);
            }
            finally
            {
                settings.PropertyChanged -= handler;
            }
        }
    }
}
