/*
 * Writing practice page whose Back and Next buttons step through the tutorial's chain of pages and
 * whose Clear button empties the box.
 */
using System.Windows;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// Practice page for writing: WRITEit types what is written over the box into it.
    /// </summary>
    public partial class TutorialWriteText : TutorialPage
    {
        public TutorialWriteText()
        {
            InitializeComponent();
        }

        private void TutorialClearCanvasClick(object sender, RoutedEventArgs e)
        {
            _WRITEit_Force.Document.Blocks.Clear();
            // A click can move keyboard focus to the button, so focus is handed back to the box
            // for the next writing.
            _WRITEit_Force.Focus();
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
            // The box has focus from the moment the page shows.
            _WRITEit_Force.Focus();
        }
    }
}
