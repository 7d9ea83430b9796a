/*
 * Try-it page with a rich text box named _WRITEit_Force inside a flow document whose page width
 * follows DocumentPageWidth. The box takes focus when the page loads and after it is cleared.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Ink;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// TutorialImage.xaml 的交互逻辑
    /// </summary>
    public partial class TutorialImage : TutorialPage
    {
        /// <summary>
        /// Each constructor call sets this, so it refers to the most recently built page.
        /// </summary>
        public static TutorialImage Instance;
        private int documentPageWidth = 549;
        public int DocumentPageWidth
        {
            get { return documentPageWidth; }
            // Each assignment resizes the flow document at once; a value of 549 gives a page width
            // of 569.
            set
            {
                documentPageWidth = value;
                FreshRichBox();
            }
        }

        private void FreshRichBox()
        {
            flowDocument.PageWidth = DocumentPageWidth + 20;
            this.InvalidateVisual();
        }

        public TutorialImage()
        {
            InitializeComponent();
            this.DataContext = this;
            Instance = this;
        }

        private void TutorialClearCanvasClick(object sender, RoutedEventArgs e)
        {
            FlowDocument fd = _WRITEit_Force.Document;
            fd.Blocks.Clear();
            _WRITEit_Force.Focus();
            // After clearing, the width is taken from the box instead, at 12 less than its Width.
            flowDocument.PageWidth = _WRITEit_Force.Width - 12;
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
