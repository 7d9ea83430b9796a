using System;

namespace DisableOSKCommand
{
    class Program
    {
        /// <summary>
        /// Neither constant is read in the shown code.
        /// </summary>
        private const string ApplicationName = "WRITEit";
        private const string OSKLogName = "Application";

        static void Main(string[] args)
        {
            // disable OSK
            try
            {
                // Any exception from disabling the keyboard is swallowed, so the tool always exits
                // normally and reports nothing.
                com.evritra.utilities.WindowsServiceManagement.OnScreenKeyboardManagement.DisableOSK();
            }
            catch (Exception)
            {
            }

            return;
        }
    }
}
