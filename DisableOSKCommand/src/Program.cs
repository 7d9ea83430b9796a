using System;

namespace DisableOSKCommand
{
    class Program
    {
        /// <summary>
        /// Neither constant is read.
        /// </summary>
        private const string ApplicationName = "WRITEit";
        private const string OSKLogName = "Application";

        static void Main(string[] args)
        {
            // disable OSK
            try
            {
                // A failure to disable the keyboard is told on the error output and in the exit code.
                com.evritra.utilities.WindowsServiceManagement.OnScreenKeyboardManagement.DisableOSK();
            }
            catch (Exception ex)
            {
                Console.Error.WriteLine("Disabling the on-screen keyboard service failed: " + ex.Message);
                Environment.ExitCode = 1;
            }

            return;
        }
    }
}
