/*
 * Intro page for images. Its constructor builds its next page, a TutorialGestureAnimation, and a
 * TutorialImage try-it page.
 */
using System.Windows;
using System.Windows.Controls;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialImageAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialImageAnimation : TutorialPage
    {
        TutorialPage tryITPage;
        public TutorialImageAnimation()
        {
            InitializeComponent();
            NextPage = new TutorialGestureAnimation();
            NextPage.PreviousPage = this;
            tryITPage = new TutorialImage();
            // The try-it page goes back to this page and forward to the same next page, so Next
            // from either page lands on one shared TutorialGestureAnimation.
            tryITPage.NextPage = NextPage;
            tryITPage.PreviousPage = this;
        }

        private void TutorialTryItClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(tryITPage);
        }

        private void TutorialBackClick(object sender, RoutedEventArgs e)
        {
            this.GoBack();
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }
    }
}
