using System.Windows;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Asks whether usage data may be sent. Display answers Yes only for the Yes button; closing
    /// the window answers No.
    /// </summary>
    public partial class MetricOptInWindow : Window
    {
        private MessageBoxResult _result = MessageBoxResult.No;

        public MetricOptInWindow()
        {
            InitializeComponent();
        }

        public MessageBoxResult Display()
        {
            ShowDialog();
            return _result;
        }

        private void YesButton_Click(object sender, RoutedEventArgs e)
        {
            _result = MessageBoxResult.Yes;
            Close();
        }

        private void NoButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
