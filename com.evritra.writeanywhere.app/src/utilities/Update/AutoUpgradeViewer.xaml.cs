using System.Windows;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.app;

namespace com.evritra.utilities.Update
{
    /// <summary>
    /// A message about an update: an error or notice with OK, a question with OK and Cancel.
    /// </summary>
    public partial class AutoUpgradeViewer : Window
    {
        private MessageBoxResult _result = MessageBoxResult.None;

        public AutoUpgradeViewer(ControlMode mode, ControlType controlType)
        {
            InitializeComponent();
            Title = Resource.AutoUpdateTitle_Evritra + " " + (controlType == ControlType.LanguageUpdate ? Resource.LangUpdate_Header : Resource.AutoUpdate_Header);
            if (mode == ControlMode.Exception || mode == ControlMode.Information || mode == ControlMode.InformationWithConfirmation)
            {
                Cancel_Button.Visibility = Visibility.Collapsed;
            }
        }

        /// <summary>Shows the message and waits; closing the window gives None.</summary>
        public MessageBoxResult ShowMessage(string message)
        {
            MessageText.Text = message;
            ShowDialog();
            return _result;
        }

        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.OK;
            Close();
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Cancel;
            Close();
        }
    }
}
