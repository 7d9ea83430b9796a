using System.Runtime.InteropServices;

namespace com.evritra.utilities.Utility
{
    public static class ProcessQuery
    {
        private const uint SPI_GETSCREENREADER = 0x0046;

        [DllImport("user32.dll")]
        private static extern bool SystemParametersInfo(uint uiAction, uint uiParam, ref bool pvParam, uint fWinIni);

        /// <summary>
        /// Whether a screen reader tells Windows it runs (SPI_GETSCREENREADER); false where that cannot be asked.
        /// </summary>
        public static bool IsScreenReaderRunning()
        {
            bool running = false;
            try
            {
                return SystemParametersInfo(SPI_GETSCREENREADER, 0, ref running, 0) && running;
            }
            catch (System.Exception)
            {
                return false;
            }
        }
    }
}
