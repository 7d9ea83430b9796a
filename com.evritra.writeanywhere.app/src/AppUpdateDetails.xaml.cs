using System.Windows;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Tells the user about an update. With updateAvailable the update brought new features, and
    /// the onboarding button offers their tips.
    /// </summary>
    public partial class AppUpdateDetails : Window
    {
        public event RoutedEventHandler OnboardingButtonClick;

        public AppUpdateDetails(bool updateAvailable)
        {
            InitializeComponent();
            OnboardingButton.Visibility = updateAvailable ? Visibility.Visible : Visibility.Collapsed;
        }

        public bool? ShowDialog(string messageToUser)
        {
            MessageText.Text = messageToUser;
            return ShowDialog();
        }

        private void OnboardingButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
            RoutedEventHandler onboardingButtonClick = OnboardingButtonClick;
            if (onboardingButtonClick != null)
            {
                onboardingButtonClick(sender, e);
            }
        }

        private void OKButton_Click(object sender, RoutedEventArgs e)
        {
            Close();
        }
    }
}
