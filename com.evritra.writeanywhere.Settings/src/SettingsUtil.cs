using System;
using System.Reflection;

namespace com.evritra.writeanywhere.Settings
{
    public static class SettingsUtil
    {
        /// <summary>The version of the running program (its entry assembly; the caller's where there is none).</summary>
        public static Version GetExecutingApplicationVersion()
        {
            return (Assembly.GetEntryAssembly() ?? Assembly.GetCallingAssembly()).GetName().Version;
        }
    }
}
