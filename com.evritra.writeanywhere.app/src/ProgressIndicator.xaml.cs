#region file information
using com.evritra.utilities.Resources;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.Collections.Concurrent;
using System.Diagnostics.CodeAnalysis;
using System.Security.Cryptography;
using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Core;
using System.Windows.Media.TextFormatting;
using com.evritra.utilities;
using System.Runtime.InteropServices.WindowsRuntime;
#endregion

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Progress indicator window.
    /// </summary>
    public partial class ProgressIndicator : Window
    {
        /* Hold instance of this window so we don't get a new one */
        private static ProgressIndicator _instance = new ProgressIndicator();

        /* private constructor */
        private ProgressIndicator()
        {
            // The XAML gives this window no chrome, no taskbar entry and a transparent background,
            // so it appears as a floating indicator centred on screen.
            InitializeComponent();
        }

        /* 
         * Public static to show progress indicator if we have a singleton existing 
         */
        public static void Start()
        {
            // The one instance is created when the class is first used and reused by every Start
            // and Stop call, so repeated calls never stack up windows.
            if (null != _instance)
            {
                // Topmost keeps the indicator above other windows while it is visible.
                _instance.Topmost = true;
                _instance.Show();
            }
        }

        /* 
         * Public static to hide progress indicator if we have a singleton existing 
         */
        public static void Stop()
        {
            if (null != _instance)
            {
                // Topmost is cleared before hiding so the reused window does not keep topmost
                // status between uses.
                _instance.Topmost = false;
                // Hide rather than Close, because a closed WPF window cannot be shown again and
                // the single instance must stay usable.
                _instance.Hide();
            }
        }
    }
}
