/*
 * Intro page for writing text, with a try-it page and the same show-again checkbox as the
 * touch-mode pages. Its constructor builds the next page, which builds its own successor. Creating
 * this page therefore builds the rest of the chain: TutorialImageAnimation,
 * TutorialGestureAnimation and TutorialCongrats.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialWriteTextAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialWriteTextAnimation : TutorialPage
    {
        private int miShowTimes = 0;
        TutorialPage tryITPage;
        public TutorialWriteTextAnimation()
        {
            InitializeComponent();
            if (TutorialDoShow != null)
            {
                // A stored count above zero clears the checkbox; zero or below checks it.
                miShowTimes = SettingsManager.Instance.Get<int>(SettingsKey.WriteITIntance, SettingsLocation.User);
                if (miShowTimes > 0)
                {
                    TutorialDoShow.IsChecked = false;
                }
                else
                {
                    TutorialDoShow.IsChecked = true;
                }
            }
            NextPage = new TutorialImageAnimation();
            NextPage.PreviousPage = this;
            tryITPage = new TutorialWriteText();
            // Next from the try-it page reaches the same TutorialImageAnimation as Next on this
            // page.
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

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int iShowTimes = 0;
            if (TutorialDoShow.IsChecked == true)
            {
                // When checked, -1 is sent; otherwise the count read in the constructor is sent
                // back unchanged.
                iShowTimes = -1;
            }
            else
            {
                iShowTimes = miShowTimes;
            }
            TutorialControl.NotifyWRITEitWindow(2030, new IntPtr(iShowTimes), IntPtr.Zero);
        }
    }
}
