using System;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Microsoft.Win32;
using Xunit;

namespace WRITEit.Tests
{
    public class SettingsTests
    {
        static SettingsTests()
        {
            // This run's own machine registry and ini file (mono keeps the user's registry under HOME).
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MonoProcess.NewFolder());
            Environment.SetEnvironmentVariable("XDG_DATA_HOME", MonoProcess.NewFolder());
        }

        [Theory]
        [InlineData(SettingsLocation.LocalMachine)]
        [InlineData(SettingsLocation.IniFile)]
        public void AValueSetInOneRunIsReadInTheNext(SettingsLocation location)
        {
            double value = new Random().NextDouble() * 1000;
            Assert.True(new SettingsManager().Set(SettingsKey.PenMenuLocationX, value, location));

            SettingsManager nextRun = new SettingsManager();
            Assert.Equal(value, nextRun.Get<double>(SettingsKey.PenMenuLocationX, location));
            Assert.Equal(value, nextRun.Get<double?>(SettingsKey.PenMenuLocationX, location));
        }

        [Fact]
        public void VolatileValuesEndWithTheirManager()
        {
            SettingsManager manager = new SettingsManager();
            manager.Set(SettingsKey.CurrentInputMethodString, "Finger", SettingsLocation.Volatile);

            Assert.Equal("Finger", manager.Get<string>(SettingsKey.CurrentInputMethodString, SettingsLocation.Volatile));
            Assert.False(new SettingsManager().TryGet(SettingsKey.CurrentInputMethodString, out string _, SettingsLocation.Volatile));
        }

        [Fact]
        public void WithNothingStoredTheInkPenStartsVisibleAndAStoredValueWins()
        {
            SettingsManager manager = new SettingsManager();

            // SetInkAndOCRLanguage's reads on a new machine: a colour that parses, a width above 0.
            Assert.Equal(255, System.Drawing.ColorTranslator.FromHtml(manager.Get<string>(SettingsKey.PenSettingsCommandStrokeColor)).A);
            Assert.True(manager.Get<double>(SettingsKey.PenSettingsDefaultStrokeThickness) > 0);
            manager.Set(SettingsKey.PenSettingsDefaultStrokeThickness, 3d, SettingsLocation.Volatile);
            Assert.Equal(3d, manager.Get<double>(SettingsKey.PenSettingsDefaultStrokeThickness));
        }

        [Fact]
        public void ARegistryReadFindsTheUsersValueAndConvertsWhatOthersWrote()
        {
            SettingsManager manager = new SettingsManager();
            string language = Guid.NewGuid().ToString();
            manager.Set(SettingsKey.MainWindow_DefaultLanguage, language, SettingsLocation.User);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Evritra\WRITEit"))
            {
                key.SetValue("StrokeAutoConversionEnabled", 1, RegistryValueKind.DWord);
                key.SetValue("OCRPreviewMaxWords", "many");
            }

            Assert.Equal(language, manager.Get<string>(SettingsKey.MainWindow_DefaultLanguage, SettingsLocation.Registry));
            Assert.True(manager.TryGet(SettingsKey.StrokeAutoConversionEnabled, out bool enabled, SettingsLocation.System) && enabled);
            Assert.False(manager.TryGet(SettingsKey.OCRPreviewMaxWords, out int _, SettingsLocation.System));
        }
    }
}
