using System;
using System.Text;
using com.evritra.writeanywhere.Core;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Tells the running WRITEit what the user chose in the tutorial.
    /// </summary>
    public static class TutorialControl
    {
        /// <summary>
        /// Title of WRITEit's main window; it is told apart from other windows of that title by the
        /// window long at index -21, which MainWindow sets to 1 (the rule WRITEit's App finds it by).
        /// </summary>
        const String MAINWINDOW_NAME = "WRITEit";

        /// <summary>
        /// Posts msg to WRITEit's main window without waiting; dropped when WRITEit is not running.
        /// </summary>
        public static void NotifyWRITEitWindow(int msg, IntPtr wParam, IntPtr lParam)
        {
            IntPtr hwndWRITEit = IntPtr.Zero;
            Native.EnumWindows(delegate (IntPtr hWnd, IntPtr l)
            {
                StringBuilder winText = new StringBuilder(256);
                if (Native.GetWindowText(hWnd, winText, 256) > 0 && winText.ToString() == MAINWINDOW_NAME
                    && Native.GetWindowLong(hWnd, -21) == 1)
                {
                    hwndWRITEit = hWnd;
                    return false;
                }
                return true;
            }, IntPtr.Zero);
            if (hwndWRITEit != IntPtr.Zero)
            {
                Native.PostMessage(hwndWRITEit, msg, wParam, lParam);
            }
        }
    }
}
