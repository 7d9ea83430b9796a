using System;
using System.Diagnostics;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// The error state to show the user about the window WRITEit writes over: Windows keeps a
    /// program from sending input to, and reading the fields of, a program that runs as
    /// administrator unless it runs so itself.
    /// </summary>
    public static class StateError
    {
        /// <summary>The message for the foreground window's error state; "" when there is none.</summary>
        public static string checkForErrorToStateInterface()
        {
            IntPtr foreground = Native.GetForegroundWindow();
            uint processId = Native.GetWindowProcessId(foreground);
            if (foreground == IntPtr.Zero || !Native.IsElevated(processId) || Native.IsElevated((uint)Process.GetCurrentProcess().Id))
            {
                return string.Empty;
            }
            return "WRITEit cannot write into " + Native.GetActiveProcessFileName() + ", which runs as administrator. Start WRITEit as administrator to write there.";
        }
    }
}
