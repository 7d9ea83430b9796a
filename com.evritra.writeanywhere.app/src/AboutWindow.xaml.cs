using System.ComponentModel;
using System.Windows;
using com.evritra.writeanywhere.Settings;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The product name and the version of the running program. MainWindow keeps one and shows it
    /// again, so closing it only hides it.
    /// </summary>
    public partial class AboutWindow : Window
    {
        public AboutWindow()
        {
            InitializeComponent();
            VersionText.Text = "Version " + SettingsUtil.GetExecutingApplicationVersion();
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Hide();
        }

        private void Window_Closing(object sender, CancelEventArgs e)
        {
            e.Cancel = true;
            Hide();
        }
    }
}
