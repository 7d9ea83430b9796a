using System;

using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities.Resources.Strings;
using System.IO;
using System.Diagnostics;
using System.Reflection;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialGestureAnimation.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialGestureAnimation : TutorialPage
    {
        TutorialPage tryITPage;
        /// <summary>
        /// Builds the end of the chain: the practice page shares this page's Next target and
        /// returns here on Back.
        /// </summary>
        public TutorialGestureAnimation()
        {
            InitializeComponent();
            NextPage = new TutorialCongrats();
            NextPage.PreviousPage = this;
            tryITPage = new TutorialGesture();
            tryITPage.NextPage = NextPage;
            tryITPage.PreviousPage = this;
        }

        private void TutorialTryItClick(object sender, RoutedEventArgs e)
        {
            this.NavigationService.Navigate(tryITPage);
        }

        private void TutorialGestureClick(object sender, RoutedEventArgs e)
        {
            // The program's own path with quotes stripped is cut at its last backslash to find
            // the program folder; for C:\App\t.exe that folder is C:\App, and without a
            // backslash it is the current folder.
            string adPath = Assembly.GetExecutingAssembly().Location;
            adPath = adPath.Replace("\"", "");
            if (!String.IsNullOrEmpty(adPath))
            {
                int iCut = adPath.LastIndexOf("\\");
                String asFileName = (iCut < 0 ? "." : adPath.Substring(0, iCut))
                    + "/Resources/Files/" + Resource.GestureSheetFileName;
                // Nothing happens when the sheet file is absent.
                if (File.Exists(asFileName))
                {
                    Process.Start(asFileName);
                }
            }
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
