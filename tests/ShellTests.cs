/*
 * Tests the auto-convert delay levels read from a comma-separated setting, and the maker check on
 * the BIOS registry key, both against a fresh Mono registry set up in the static constructor.
 */
using System;
using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Microsoft.Win32;
using Xunit;

namespace WRITEit.Tests
{
    /// <summary>The parts of WRITEit's program shell that run without WPF.</summary>
    public class ShellTests
    {
        static ShellTests()
        {
            Environment.SetEnvironmentVariable("MONO_REGISTRY_PATH", MonoProcess.NewFolder());
        }

        [Fact]
        public void ConvertDelayLevelsComeFromTheHandsListAndClampAtItsEnds()
        {
            // Blank and empty entries are dropped, leaving the levels 500, 1000 and 2000.
            SettingsManager.Instance.Set(SettingsKey.AutoConvertTimeDelaySetting, "500, ,1000,2000,", SettingsLocation.User);
            // In PEN mode the levels come from this right-hand list, as the asserts after
            // Refresh(TouchMode.PEN) show.
            SettingsManager.Instance.Set(SettingsKey.AutoConvertTimeDelaySetting_RightHand, "700", SettingsLocation.User);
            AutoConvertTimeDelayValues delays = AutoConvertTimeDelayValues.Instance;

            delays.Refresh(TouchMode.LeftHand);
            Assert.Equal(new[] { 500, 1000, 2000 }, delays.Values);
            // Level 5 is past the last index 2, so it clamps to 2000.
            Assert.Equal(2000, delays.GetValue(5));
            Assert.Equal(1, delays.GetLevel(1000));
            // 700 is not one of the levels, so no index is found.
            Assert.Equal(-1, delays.GetLevel(700));

            delays.Refresh(TouchMode.PEN);
            Assert.Equal(700, delays.GetValue(0));
            SettingsManager.Instance.Set(SettingsKey.AutoConvertTimeDelaySetting_RightHand, "", SettingsLocation.User);
            delays.Refresh(TouchMode.PEN);
            // An empty list yields 0 for level 0.
            Assert.Equal(0, delays.GetValue(0));
        }

        [Fact]
        public void AMachineOfAnotherMakerIsRefused()
        {
            using (RegistryKey bios = Registry.LocalMachine.CreateSubKey(@"HARDWARE\DESCRIPTION\System\BIOS"))
            {
                bios.SetValue("SystemManufacturer", "Other Computers Ltd");
                Assert.False(new SystemInfo().IsEvritraSystem());
                bios.DeleteValue("SystemManufacturer");
                // With no manufacturer value at all, the check still refuses.
                Assert.False(new SystemInfo().IsEvritraSystem());
            }
        }
    }
}
