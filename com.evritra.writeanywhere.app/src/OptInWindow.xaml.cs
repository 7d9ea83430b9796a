/*
 * Backs the opt-in dialog: the button handler turns the OptIn checkbox into the dialog result and
 * the OnBoot checkbox into a Startup-folder shortcut plus the RunAtConsoleLogon setting, then
 * closes the window. RecordOptInDate writes the OptInTime setting and GetOptInDate reads it back,
 * both from the hardware-independent location.
 */
#region file information
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Navigation;
using System.Windows.Shapes;
using com.evritra.writeanywhere.Core;
using System.IO;
using System.Reflection;
using com.evritra.utilities;
using com.evritra.writeanywhere.Settings;
using Strings = com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Settings.Enumerations;

#endregion

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for OptInWindow.xaml
    /// </summary>
    public partial class OptInWindow : Window
    {
        public OptInWindow()
        {
            InitializeComponent();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {


        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            Title = Strings.Resource.AppName;

        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            // The result is true only when OptIn is checked; an unchecked or indeterminate box
            // both give false.
            DialogResult = OptIn.IsChecked == true;
            // IsChecked has no value only for an indeterminate checkbox, in which case the
            // shortcut is left untouched and run-at-logon is turned off.
            if (OnBoot.IsChecked.HasValue)
            {
                string writeItPath = Assembly.GetExecutingAssembly().Location;
                string writeItName = System.IO.Path.GetFileNameWithoutExtension(writeItPath);
                string startupShortcut = null;
                string startupFolder = Environment.GetFolderPath(Environment.SpecialFolder.Startup);
                if (!string.IsNullOrWhiteSpace(startupFolder))
                {
                    // The shortcut is named after the running executable, so "App.exe" becomes
                    // "App.lnk" in the user's Startup folder.
                    startupShortcut = System.IO.Path.Combine(startupFolder, writeItName + ".lnk");

                }
                if (startupShortcut != null)
                {
                    if (OnBoot.IsChecked == true)
                    {
                        // The shortcut launches the executable with "/autorun". The setting below
                        // is stored as true even when creating the shortcut fails, and that
                        // failure is only logged.
                        if (!Util.CreateStartupShortcut(startupShortcut, writeItPath, "/autorun"))
                        {
                            DesktopLogger.WriteLine("Failure trying to create startup shortcut");
                        }
                        SettingsManager.Instance.Set<bool>(SettingsKey.RunAtConsoleLogon, true, SettingsLocation.HardwareIndependent);


                    }
                    else
                    {
                        try
                        {
                            // Deletes only the shortcut of the same name, so unticking OnBoot
                            // undoes an earlier tick.
                            if (File.Exists(startupShortcut))
                            {
                                File.Delete(startupShortcut);
                            }
                        }
                        catch
                        {

                        }
                        SettingsManager.Instance.Set<bool>(SettingsKey.RunAtConsoleLogon, false, SettingsLocation.HardwareIndependent);
                    }
                }
                else
                {
                    DesktopLogger.WriteLine("Failure trying to get startup location");
                }
            }
            else
            {
                SettingsManager.Instance.Set<bool>(SettingsKey.RunAtConsoleLogon, false, SettingsLocation.HardwareIndependent);
            }
            Close();

        }

        public static string GetOptInDate()
        {
            return SettingsManager.Instance.Get<string>(SettingsKey.OptInTime, SettingsLocation.HardwareIndependent);
        }

        public bool RecordOptInDate(bool? forceOptIn = null)
        {
            // An explicit forceOptIn overrides the checkbox. With no override and an unchecked
            // box, optIn is false, so the empty string is stored and false is returned.
            bool? optIn = forceOptIn == null ? OptIn.IsChecked : forceOptIn;
            if (optIn != null)
            {
                if (optIn == true)
                {
                    // The time is stored as text in the current culture's format, which is the
                    // string GetOptInDate returns.
                    SettingsManager.Instance.Set<string>(SettingsKey.OptInTime, DateTime.Now.ToString(), SettingsLocation.HardwareIndependent);
                    return true;
                }
            }

            SettingsManager.Instance.Set<string>(SettingsKey.OptInTime, "", SettingsLocation.HardwareIndependent);
            return false;
        }

        private void OptCloseClick(object sender, RoutedEventArgs e)
        {
            Close();
        }

        private void EvritraPrivacyStatementLink_RequestNavigate(object sender, RequestNavigateEventArgs e)
        {
            string url = "http://www.vendor-privacy.example/privacy/software/us/en";
            // The URL is put in quotes so explorer.exe receives it as a single argument.
            string args = "\"" + url + "\"";
            MainWindow.StartWithoutWindow("explorer.exe", args, false);
        }
    }
}
