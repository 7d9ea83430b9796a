using System.Windows;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Last page of the chain; Close ends the tutorial.
    /// </summary>
    public partial class TutorialCongrats : TutorialPage
    {
        public TutorialCongrats()
        {
            InitializeComponent();
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialCloseClick(object sender, RoutedEventArgs e)
        {
            Window.GetWindow(this).Close();
        }
    }
}
