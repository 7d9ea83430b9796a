using System;
using System.Windows;
using System.Windows.Input;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Runs the feature tips in the tip windows (OnBoardingWindow): the toolbar tip, beside the pen
    /// menu's window. A run lasts until the tip closes; Hide ends it as force-closed.
    /// </summary>
    public static class OnBoardingManager
    {
        private class LaunchCommand : ICommand
        {
            public event EventHandler CanExecuteChanged
            {
                add { CommandManager.RequerySuggested += value; }
                remove { CommandManager.RequerySuggested -= value; }
            }

            public bool CanExecute(object parameter)
            {
                return !IsRunning;
            }

            public void Execute(object parameter)
            {
                Begin();
                try
                {
                    LaunchAllTips(parameter as Window ?? Application.Current.MainWindow);
                }
                finally
                {
                    End();
                }
            }
        }

        private static FrameworkElement s_penMenu;
        private static Window s_shownTip;

        public static bool IsRunning { get; private set; }

        /// <summary>
        /// Whether the last run was ended by Hide.
        /// </summary>
        public static bool ForceClosed { get; private set; }

        /// <summary>
        /// Shows all tips, owned by the window given as the parameter; it can run while no run is on.
        /// </summary>
        public static readonly ICommand LaunchOnboardingComm = new LaunchCommand();

        public static void Begin()
        {
            IsRunning = true;
            ForceClosed = false;
        }

        public static void End()
        {
            IsRunning = false;
        }

        public static void Hide()
        {
            ForceClosed = true;
            if (s_shownTip != null)
            {
                s_shownTip.Close();
            }
        }

        /// <summary>
        /// Keeps the pen menu the toolbar tip stands beside; no tip window tells of the settings.
        /// </summary>
        public static void CreateTips(Window settingsWindow, FrameworkElement penMenu)
        {
            s_penMenu = penMenu;
        }

        public static void LaunchAllTips(Window owner)
        {
            Show(owner);
        }

        /// <summary>
        /// The toolbar tip is also the newest.
        /// </summary>
        public static void LaunchLatestTips(Window owner)
        {
            Show(owner);
        }

        /// <summary>
        /// Returns when the tip closes; with no tip after it, its button reads OK.
        /// </summary>
        private static void Show(Window owner)
        {
            Window penMenuWindow = null;
            if (s_penMenu != null)
            {
                penMenuWindow = Window.GetWindow(s_penMenu);
            }
            s_shownTip = new OnBoardingWRITEitToolbarTip(owner, null, penMenuWindow);
            s_shownTip.ShowDialog();
            s_shownTip = null;
        }
    }
}
