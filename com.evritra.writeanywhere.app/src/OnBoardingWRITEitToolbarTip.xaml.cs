/*
 * Builds the onboarding tip that explains the toolbar, filling its texts from localized resources.
 * It places the tip 20 pixels to the right of the previous step's window, with the top edges
 * aligned. The owner and next-step window go to the OnBoardingWindow base.
 */
using System.Windows;
using System.Windows.Controls;
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for OnBoardingWRITEitToolbarTip.xaml for the OnBoardingWindow
    /// </summary>
    public partial class OnBoardingWRITEitToolbarTip : OnBoardingWindow
    {
        public OnBoardingWRITEitToolbarTip(Window owner,Window nextStepWindow, Window step2TargetWindow)
            :base(owner,nextStepWindow)
        {
            InitializeComponent();
            HeaderMessage.Text = Resource.OnBoarding_ToolbarHeader;
            WritingDetails.Text = Resource.OnBoarding_WritingDetails;
            TrashDetails.Text = Resource.OnBoarding_TrashDetails;
            OpacityDetails.Text = Resource.OnBoarding_OpacityDetails;

            double tipLeft = 0.0;
            double tipTop = 0.0;

            // Without a target window, the tip keeps the position it had before this constructor
            // ran.
            if (step2TargetWindow != null)
            {
                tipLeft = step2TargetWindow.Left + step2TargetWindow.ActualWidth + 20;
                tipTop = step2TargetWindow.Top;
                this.Left = tipLeft;
                this.Top = tipTop;
            }

            if (OKButtonText != null)
            {
                // Copies the base class's OK label into the button text, but only when that text
                // element exists.
                OKButtonText.Text = OKButtonContent;
            }

        }
    }
}
