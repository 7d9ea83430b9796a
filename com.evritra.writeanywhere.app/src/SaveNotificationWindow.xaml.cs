/*
 * Each time the window becomes visible it shows the stored default save location. Its link hides
 * the window, opens that folder if it exists, then raises SaveLocationClick with the click's
 * arguments.
 */
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Windows;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Tells where notes are saved, with a link that opens that folder. MainWindow keeps one, so
    /// closing it only hides it.
    /// </summary>
    public partial class SaveNotificationWindow : Window
    {
        public event RoutedEventHandler SaveLocationClick;

        public SaveNotificationWindow()
        {
            InitializeComponent();
        }

        private void Window_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            if (IsVisible)
            {
                // Read again on every show, so a location changed or reset while the window was
                // hidden is what appears.
                SaveLocationText.Text = SettingsManager.Instance.Get<string>(SettingsKey.DefaultSaveLocation);
            }
        }

        private void SaveLocation_Click(object sender, RoutedEventArgs e)
        {
            Hide();
            // A missing or empty location skips opening the folder, but the event below is still
            // raised.
            if (Directory.Exists(SaveLocationText.Text))
            {
                Process.Start(SaveLocationText.Text);
            }
            RoutedEventHandler saveLocationClick = SaveLocationClick;
            if (saveLocationClick != null)
            {
                saveLocationClick(sender, e);
            }
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            // Cancelling keeps this instance usable; a WPF window that has closed cannot be shown
            // again.
            e.Cancel = true;
            Hide();
        }
    }
}
