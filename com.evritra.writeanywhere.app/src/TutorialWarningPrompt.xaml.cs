/*
 * Window that passes its OK and Cancel clicks to subscribers through two events, while its close
 * button only hides it.
 */
using System.Windows;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for TutorialWarningPrompt.xaml
    /// </summary>
    public partial class TutorialWarningPrompt : Window
    {
        public event System.EventHandler<RoutedEventArgs> OkClicked;

        public event System.EventHandler<RoutedEventArgs> CancelClicked;

        // ctor
        public TutorialWarningPrompt()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Raised with the button as sender only when a handler is attached; this handler itself
        /// leaves the window open.
        /// </summary>
        private void OK_Button_Click(object sender, RoutedEventArgs e)
        {
            if (OkClicked != null)
            {
                OkClicked(sender, e);
            }
        }

        private void Cancel_Button_Click(object sender, RoutedEventArgs e)
        {
            if (CancelClicked != null)
            {
                CancelClicked(sender, e);
            }
        }

        private void TutorialPromptCloseButton_Click(object sender, RoutedEventArgs e)
        {
            // Hiding rather than closing keeps the window usable for a later Show, which a closed
            // WPF Window is not.
            this.Hide();
        }
    }
}
