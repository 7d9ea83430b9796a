/*
 * On load, reads command-line switches for culture and lock mode and, unless /lock is given, opens
 * MainCanvas as a modal dialog, carrying the remaining save count from one dialog run to the next.
 * It closes the canvas and itself on session unlock, logon or connect events, and removes that
 * subscription when it closes.
 */
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using System;
using System.Globalization;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.app;
using Microsoft.Win32;
using System.Windows.Ink;

namespace com.evritra.writeanywhere.lockscreen
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window
    {
        private MainCanvas MainCanvasWindow;
        /// <summary>
        /// Passed into each new MainCanvas and updated from it afterwards, so a later canvas
        /// continues the count instead of starting over.
        /// </summary>
        private int maxNumberOfSaves = 99;
        /// <summary>
        /// Kept in a field so the same delegate can be removed from the static
        /// SystemEvents.SessionSwitch event in OnClosed.
        /// </summary>
        private SessionSwitchEventHandler lockScreenEventHandler;

        public MainWindow()
        {
            InitializeComponent();

            lockScreenEventHandler = new SessionSwitchEventHandler(SystemEvents_SessionSwitch);
            Microsoft.Win32.SystemEvents.SessionSwitch += lockScreenEventHandler;

        }

        protected override void OnClosed(EventArgs e)
        {
            if (lockScreenEventHandler != null)
            {
                Microsoft.Win32.SystemEvents.SessionSwitch -= lockScreenEventHandler;
                lockScreenEventHandler = null;
            }

            base.OnClosed(e);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            IntPtr winHandle = com.evritra.writeanywhere.Core.Native.SetWindow_NoActivate(this);
            com.evritra.writeanywhere.Core.Native.SetOwningWindowTopmost(winHandle, com.evritra.writeanywhere.Core.Native.HWND_TOPMOST,
                com.evritra.writeanywhere.Core.Native.GetWindow(winHandle, com.evritra.writeanywhere.Core.Native.GetWindowCmd.GW_OWNER));

            this.Topmost = true;

            string[] commandLineArgs = null;
            commandLineArgs = Environment.GetCommandLineArgs();
            bool openCanvasAtStart = true;

            if (commandLineArgs != null)
            {
                for (int i = 0; i < commandLineArgs.Length; i++)
                {
                    if (commandLineArgs[i].StartsWith("/culture:", StringComparison.OrdinalIgnoreCase))
                    {
                        // "/culture:" has 9 characters, so "/culture:fr-FR" yields "fr-FR". An
                        // unknown name throws inside the try, and the thread culture stays
                        // unchanged.
                        string cultureName = commandLineArgs[i].Substring(9).Trim();
                        if (!string.IsNullOrWhiteSpace(cultureName))
                        {
                            try
                            {
                                // See if the input is a valid culture
                                CultureInfo newCulture = new CultureInfo(cultureName);
                                Thread.CurrentThread.CurrentUICulture = newCulture;
                                Thread.CurrentThread.CurrentCulture = newCulture;
                            }
                            catch { }
                        }
                    }
                    else if (commandLineArgs[i].StartsWith("/lock", StringComparison.OrdinalIgnoreCase))
                    {
                        // Any argument that starts with "/lock", in any letter case, stops the
                        // canvas from opening at start.
                        openCanvasAtStart = false;
                    }
                }
            }

            if (openCanvasAtStart == true)
            {
                Canvas_Click(this, null);
            }
        }
        /// <summary>
        /// ShowDialog blocks until the canvas closes, and then the remaining save count is read
        /// back from it.
        /// </summary>
        private void Canvas_Click(object sender, RoutedEventArgs e)
        {
            MainCanvasWindow = new MainCanvas(maxNumberOfSaves);
            MainCanvasWindow.ShowDialog();

            try
            {
                maxNumberOfSaves = MainCanvasWindow.MaxNumberOfSaves;
            }
            catch{}


            MainCanvasWindow = null;
        }
        void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            // Any other reason, such as SessionLock, is ignored. On the listed reasons the canvas
            // is closed first if it is visible, then this window.
            if (e.Reason == SessionSwitchReason.SessionUnlock ||
                e.Reason == SessionSwitchReason.SessionLogon    ||
                e.Reason == SessionSwitchReason.RemoteConnect  ||
                e.Reason == SessionSwitchReason.ConsoleConnect)
            {
                if (MainCanvasWindow != null && MainCanvasWindow.IsVisible)
                {
                    MainCanvasWindow.Close();
                }

                this.Close();               
            }
        }
    }
}
