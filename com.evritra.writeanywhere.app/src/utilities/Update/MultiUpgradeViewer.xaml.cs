using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.app;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// The application and language updates side by side. CheckUpdate: the available updates can be
    /// ticked, and OK approves the ticked ones for download. DownLoadUpdate: progress of each download;
    /// Cancel stops it, and closing only hides the window (not the dialog at launch) until CloseControl.
    /// RunUpdate: OK installs.
    /// </summary>
    public partial class MultiUpgradeViewer : Window
    {
        private readonly ControlMode _mode;
        private bool _closing;
        private MessageBoxResult _result = MessageBoxResult.None;

        public MultiUpgradeViewer(ControlMode mode, ControlType controlType, Window owner)
        {
            InitializeComponent();
            _mode = mode;
            Owner = owner;
            Title = Resource.AutoUpdateTitle_Evritra;
            ApplicationCheck.Content = Resource.AutoUpdate_Header;
            LanguageCheck.Content = Resource.LangUpdate_Header;
            ApplicationPanel.Visibility = controlType == ControlType.LanguageUpdate ? Visibility.Collapsed : Visibility.Visible;
            LanguagePanel.Visibility = controlType == ControlType.ApplicationUpdate ? Visibility.Collapsed : Visibility.Visible;
            if (mode == ControlMode.DownLoadUpdate)
            {
                HeaderText.Text = Resource.AutoUpdate_DownloadProgressMessage;
                OK_Button.Visibility = Visibility.Collapsed;
                ApplicationProgress.Visibility = LanguageProgress.Visibility = Visibility.Visible;
                ApplicationCheck.IsChecked = LanguageCheck.IsChecked = true;
            }
        }

        /// <summary>
        /// Shows the message and status of each update; modal: waits for OK or Cancel and returns it
        /// (None when the window was closed).
        /// </summary>
        public MessageBoxResult ShowStatus(ApplicationUpdateStatus status, string headerMessage, bool modal)
        {
            if (!string.IsNullOrEmpty(headerMessage))
            {
                HeaderText.Text = headerMessage;
            }
            ShowDetails(status.AutoUpdateDetails, ApplicationCheck, ApplicationMessage);
            ShowDetails(status.LanguageUpdateDetails, LanguageCheck, LanguageMessage);
            if (!modal)
            {
                return MessageBoxResult.None;
            }
            ShowDialog();
            return _result;
        }

        private void ShowDetails(UdpateStatusDetails details, CheckBox check, TextBlock message)
        {
            if (details != null)
            {
                message.Text = details.Message;
                check.IsChecked = details.Status == Status.UpdateAvailable;
                check.IsEnabled = _mode == ControlMode.CheckUpdate && details.Status == Status.UpdateAvailable;
            }
        }

        public void UpdateProgress(UpdateType updateType, string message, int percentage)
        {
            (updateType == UpdateType.Application ? ApplicationMessage : LanguageMessage).Text = message;
            (updateType == UpdateType.Application ? ApplicationProgress : LanguageProgress).Value = percentage;
        }

        public void CloseControl()
        {
            _closing = true;
            Close();
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (_mode == ControlMode.CheckUpdate)
            {
                AutoUpdateManager.Instance.IsApprovedToRun = ApplicationCheck.IsChecked == true;
                LanguageUpdateManager.Instance.IsApprovedToRun = LanguageCheck.IsChecked == true;
            }
            _result = MessageBoxResult.OK;
            CloseControl();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (_mode == ControlMode.DownLoadUpdate)
            {
                UpdateManager.Instance.CancelDownload();
                return;
            }
            _result = MessageBoxResult.Cancel;
            CloseControl();
        }

        private void Window_Closing(object sender, System.ComponentModel.CancelEventArgs e)
        {
            if (_mode == ControlMode.DownLoadUpdate && !_closing)
            {
                e.Cancel = true;
                // The dialog of the check at launch stays up: hiding it would end the dialog, and
                // WRITEit would close before the download is installed.
                if (UpdateManager.Instance.IsAsync)
                {
                    Hide();
                }
            }
        }
    }
}
