/*
 * Tutorial page where the user picks pen or finger mode and whether the tutorial shows again. Each
 * choice is sent at once to the main window through TutorialControl.NotifyWRITEitWindow. Next
 * leads to a TutorialWriteTextAnimation that the constructor builds.
 */
using System;

using System.Windows;
using System.Windows.Controls;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialTouchModeHanded.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialTouchModeHanded : TutorialPage
    {
        const String MAINWINDOW_NAME = "WriteAnywhere";

        private int miShowTimes = 0;
        private IntPtr hwndMainWindow;

        public TutorialTouchModeHanded()
        {
            InitializeComponent();
            if (TutorialDoShow != null)
            {
                // The count stored in user settings decides the checkbox: a count of 3 leaves it
                // unchecked, while 0 or a negative count checks it.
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
        }

        private void DoShowTutorial(object sender, RoutedEventArgs e)
        {
            int iShowTimes = 0;
            if (TutorialDoShow.IsChecked == true)
            {
                // When checked, -1 is sent. When unchecked, the count read at construction is sent
                // back, so a stored 3 goes out unchanged.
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

        private void PenMode_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(2031, IntPtr.Zero, IntPtr.Zero);
            // Picking either mode enables the checkbox and the Go button if they were still
            // disabled.
            if (!TutorialDoShow.IsEnabled)
            {
                TutorialDoShow.IsEnabled = true;
            }

            if (!btnGo.IsEnabled)
            {
                btnGo.IsEnabled = true;
            }
        }

        private void FingerMode_Checked(object sender, RoutedEventArgs e)
        {
            TutorialControl.NotifyWRITEitWindow(2032, IntPtr.Zero, IntPtr.Zero);
            if (!TutorialDoShow.IsEnabled)
            {
                TutorialDoShow.IsEnabled = true;
            }

            if (!btnGo.IsEnabled)
            {
                btnGo.IsEnabled = true;
            }
        }
    }
}
