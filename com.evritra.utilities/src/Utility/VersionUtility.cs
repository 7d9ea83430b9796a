using System;
using Microsoft.Win32;

namespace com.evritra.utilities.Utility
{
    /// <summary>
    /// Which Windows the machine runs. Windows 10 and later keep their version in the registry, as
    /// Environment.OSVersion reports them as 6.2 to a program that does not declare them.
    /// </summary>
    public class VersionUtility
    {
        private static VersionUtility _instance = new VersionUtility();

        public static VersionUtility Instance
        {
            get { return _instance; }
        }

        private readonly Version _version;

        private VersionUtility()
        {
            object major = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMajorVersionNumber", null);
            object minor = Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\Windows NT\CurrentVersion", "CurrentMinorVersionNumber", 0);
            _version = major is int ? new Version((int)major, minor is int ? (int)minor : 0) : Environment.OSVersion.Version;
        }

        /// <summary>Windows 8 (6.2) or 8.1 (6.3).</summary>
        public bool IsMachineSomeVersionOfWindows8()
        {
            return _version.Major == 6 && (_version.Minor == 2 || _version.Minor == 3);
        }

        public bool IsMachineWindows10()
        {
            return _version.Major == 10;
        }
    }
}
