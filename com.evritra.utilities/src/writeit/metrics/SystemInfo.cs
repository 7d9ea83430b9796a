using System;
using Microsoft.Win32;

namespace com.evritra.utilities.writeit.metrics
{
    /// <summary>The machine WRITEit runs on, as its firmware names it.</summary>
    public class SystemInfo
    {
        private readonly string _manufacturer = Registry.GetValue(@"HKEY_LOCAL_MACHINE\HARDWARE\DESCRIPTION\System\BIOS", "SystemManufacturer", null) as string ?? "";

        /// <summary>WRITEit runs on Evritra machines only: true when the firmware names Evritra as the maker.</summary>
        public bool IsEvritraSystem()
        {
            return _manufacturer.IndexOf("Evritra", StringComparison.OrdinalIgnoreCase) >= 0;
        }
    }
}
