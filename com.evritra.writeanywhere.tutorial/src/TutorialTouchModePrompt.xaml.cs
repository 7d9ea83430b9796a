/*
 * Tutorial page where the user picks right or left hand and whether the tutorial shows again. Each
 * choice is sent to the main window through TutorialControl.NotifyWRITEitWindow. Next leads to a
 * TutorialWriteTextAnimation.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialTouchModePrompt.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialTouchModePrompt : TutorialPage
    {
        private int miShowTimes = 0;
        public TutorialTouchModePrompt()
        {
            InitializeComponent();
            if (TutorialDoShow != null)
            {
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
            NextPage = new TutorialWriteTextAnimation();
            NextPage.PreviousPage = this;
            // This is sent during construction, before the user has chosen anything, using the
            // same code that finger mode sends on TutorialTouchModeHanded.
            TutorialControl.NotifyWRITEitWindow(2032, IntPtr.Zero, IntPtr.Zero);
        }

        private void RightHanded_Checked(object sender, RoutedEventArgs e)
        {
            // The hand is passed as the first parameter: 1 for right, 0 for left.
            TutorialControl.NotifyWRITEitWindow(2029, (IntPtr)(1), IntPtr.Zero);
        }

        private void LeftHanded_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(2029, (IntPtr)(0), IntPtr.Zero);
        }

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int iShowTimes = 0;
            if (TutorialDoShow.IsChecked == true)
            {
                // As on the other pages, checked sends -1, and unchecked resends the count read
                // from settings in the constructor.
                iShowTimes = -1;
            }
            else
            {
                iShowTimes = miShowTimes;
            }
            TutorialControl.NotifyWRITEitWindow(2030, new IntPtr(iShowTimes), IntPtr.Zero);
        }

        private void TutorialNextClick(object sender, RoutedEventArgs e)
        {
            this.GoForward();
        }
    }
}
