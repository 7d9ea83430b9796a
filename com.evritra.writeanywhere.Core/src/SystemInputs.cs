/*
 * Reads the convertible slate-mode system metric and logs the keyboard capabilities on the way,
 * the same steps as OSKHandler.KeyboardIsPresent.
 */
using System;
using System.Windows.Forms;
using System.Windows.Interop;
using com.evritra.utilities;
using Windows.Devices.Input;

namespace com.evritra.writeanywhere.Core
{
    public class SystemInputs
    {
        private const int SM_CONVERTIBLESLATEMODE = 0x2003;

        /// <summary>
        /// Returns the metric, not a keyboard flag: 0 means slate mode, and an exception also
        /// yields 0.
        /// </summary>
        public static int KeyboardIsPresent
        {
            get
            {
                int result = 0;
                try
                {
                    Windows.Devices.Input.KeyboardCapabilities kc = new KeyboardCapabilities();

                    DesktopLogger.WriteLine("CallOskEXE - keyboardCapabilities = " + (kc != null ? kc.KeyboardPresent.ToString() : "0, null"));
                    result = Native.GetSystemMetrics(SM_CONVERTIBLESLATEMODE);
                }
                catch (Exception e)
                {
                    DesktopLogger.WriteLine("CallOskEXE GetSystemMetrics Exception", e);
                }
                return result;
            }
        }
    }
}
