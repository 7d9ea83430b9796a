/*
 * Checks SettingsManager's stores against empty per-run folders. A value written to the machine
 * registry or the ini file is read back by a second manager, and volatile values live only in the
 * manager that set them. Unset keys still give usable defaults, and a read with no location takes
 * the first store that holds a value.
 */
using System;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Microsoft.Win32;
using Xunit;

namespace WRITEit.Tests
{
    public class SettingsTests
    {
        /// <summary>
        /// Runs before any test body creates a SettingsManager, so every store a manager opens
        /// lands in these new folders.
        /// </summary>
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
            // A value in [0, 1000) that changes between runs, so the assertion can only pass on
            // what this run stored.
            double value = new Random().NextDouble() * 1000;
            Assert.True(new SettingsManager().Set(SettingsKey.PenMenuLocationX, value, location));

            // A second manager holds nothing in memory, so its reads must come from the store
            // named by location.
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
            string value;
            // A new manager starts with an empty volatile store, so TryGet reports false instead
            // of returning a value.
            Assert.False(new SettingsManager().TryGet(SettingsKey.CurrentInputMethodString, out value, SettingsLocation.Volatile));
        }

        [Fact]
        public void WithNothingStoredTheInkPenStartsVisibleAndAStoredValueWins()
        {
            SettingsManager manager = new SettingsManager();

            // SetInkAndOCRLanguage's reads on a new machine: a colour that parses, a width above 0.
            Assert.Equal(255, System.Drawing.ColorTranslator.FromHtml(manager.Get<string>(SettingsKey.PenSettingsCommandStrokeColor)).A);
            Assert.True(manager.Get<double>(SettingsKey.PenSettingsDefaultStrokeThickness) > 0);
            // The value is set only in the volatile store, yet a Get with no location now returns
            // 3 instead of the default.
            manager.Set(SettingsKey.PenSettingsDefaultStrokeThickness, 3d, SettingsLocation.Volatile);
            Assert.Equal(3d, manager.Get<double>(SettingsKey.PenSettingsDefaultStrokeThickness));
        }

        [Fact]
        public void AValueInAnEarlierStoreWinsOverOneInALaterStore()
        {
            SettingsManager manager = new SettingsManager();
            // A null in the user store does not hide the stores after it.
            manager.Set(SettingsKey.StrokeAutoConversionEnabled, (string)null, SettingsLocation.User);
            manager.Set(SettingsKey.StrokeAutoConversionEnabled, false, SettingsLocation.IniFile);
            using (RegistryKey key = Registry.LocalMachine.CreateSubKey(@"Software\Evritra\WRITEit"))
            {
                // As another program writes it: a number.
                key.SetValue("StrokeAutoConversionEnabled", 1, RegistryValueKind.DWord);
            }
            // The asserts here trace the search order Volatile, User, LocalMachine, IniFile; in
            // this case the registry's DWORD 1 beats the ini file's false and reads as true.
            Assert.True(manager.Get<bool>(SettingsKey.StrokeAutoConversionEnabled));

            manager.Set(SettingsKey.StrokeAutoConversionEnabled, false, SettingsLocation.User);
            Assert.False(manager.Get<bool>(SettingsKey.StrokeAutoConversionEnabled));
            manager.Set(SettingsKey.StrokeAutoConversionEnabled, true, SettingsLocation.Volatile);
            Assert.True(manager.Get<bool>(SettingsKey.StrokeAutoConversionEnabled));
        }
    }
}
