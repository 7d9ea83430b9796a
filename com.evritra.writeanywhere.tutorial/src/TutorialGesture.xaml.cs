using System.Windows;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Practice page for the gestures, on a line of text in the box.
    /// </summary>
    public partial class TutorialGesture : TutorialPage
    {
        public TutorialGesture()
        {
            InitializeComponent();
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }

        private void Page_Loaded(object sender, RoutedEventArgs e)
        {
            _WRITEit_Force.Focus();
        }
    }
}
