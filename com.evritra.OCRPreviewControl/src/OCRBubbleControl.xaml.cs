using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Input;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Core;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// The two layouts of the preview, after the OCR preview orientation setting: Horizontal opens
    /// above the ink ("above"), Vertical below it.
    /// </summary>
    public enum Orientation
    {
        Horizontal,
        Vertical
    }

    /// <summary>
    /// The preview of the recognised words: a window that floats above or below the ink, sized by
    /// <see cref="OCRBubbleProperties"/>. Tapping the words raises TextCommand, the image button
    /// ImageCommand; the pointer entering or leaving it raises PointerEnter and PointerLeave. It
    /// holds the words of the line last given, also while the preview is off, for the text inserter.
    /// </summary>
    public partial class OCRBubbleControl : Window
    {
        private readonly OCRBubbleProperties _properties = new OCRBubbleProperties();
        private List<InkWord> _words = new List<InkWord>();
        private BoundingRegion _inkRegion;
        private string _gestureName;
        private bool _showPreview;
        private bool _textEndsWithQuote;
        private bool _showOutlay;
        private bool _isPinned;
        private bool _isOCRPreviewEnabled = true;
        private bool _isDrawingInProgress;
        private bool _shouldBeOnTop = true;
        private TouchMode _touchMode = TouchMode.AUTO_DETECT;

        public event EventHandler TextCommand;
        public event EventHandler ImageCommand;
        public event EventHandler PointerEnter;
        public event EventHandler PointerLeave;

        public OCRBubbleControl()
        {
            InitializeComponent();
            MaxWordsViewedInPreview = 100;
            _properties.SetDefaultProperties(_touchMode);
            DataContext = _properties;
            // Taps on the bubble must leave the focus in the field being written to.
            Native.SetWindow_NoActivate(this);
        }

        public int BubbleWordCount
        {
            get { return _words.Count; }
        }

        /// <summary>
        /// Only the last words are shown when the line holds more.
        /// </summary>
        public int MaxWordsViewedInPreview { get; set; }

        public bool ShouldBeOnTop
        {
            get { return _shouldBeOnTop; }
            set
            {
                _shouldBeOnTop = value;
                _properties.SetButtonMargin(value);
            }
        }

        public Orientation Orientation
        {
            get { return _shouldBeOnTop ? Orientation.Horizontal : Orientation.Vertical; }
        }

        public TouchMode TouchMode
        {
            get { return _touchMode; }
            set
            {
                _touchMode = value;
                EnableSettings();
            }
        }

        /// <summary>
        /// Off, the bubble stays hidden; it still takes the words.
        /// </summary>
        public bool IsOCRPreviewEnabled
        {
            get { return _isOCRPreviewEnabled; }
            set
            {
                _isOCRPreviewEnabled = value;
                Refresh();
            }
        }

        /// <summary>
        /// While the ink is a drawing the bubble shows that instead of words, and offers the image
        /// button to insert it.
        /// </summary>
        public bool IsDrawingInProgress
        {
            get { return _isDrawingInProgress; }
            set
            {
                _isDrawingInProgress = value;
                Refresh();
            }
        }

        /// <summary>
        /// Takes the sizes for the touch mode and the margins for above or below again (settings
        /// may have changed while the settings window was open).
        /// </summary>
        public void EnableSettings()
        {
            _properties.SetDefaultProperties(_touchMode);
            _properties.SetButtonMargin(_shouldBeOnTop);
            Refresh();
        }

        /// <summary>
        /// Shows the words of the line. A line ending with an open quote (textEndsWithQuote) keeps
        /// its words until the word the quote opens comes, so the quote is shown as the last word
        /// on top of the MaxWordsViewedInPreview words before it. Reading the words throws
        /// InvalidOperationException while the page changes the line at the same time; the callers
        /// catch it and update again later.
        /// </summary>
        public void UpdateItemsUsingLine(TextLine line, bool enableOCRPreview, bool textEndsWithQuote)
        {
            _words = line.getWords();
            _textEndsWithQuote = textEndsWithQuote;
            _inkRegion = line.GetBoundingRegion();
            _gestureName = null;
            _showPreview = enableOCRPreview;
            Refresh();
        }

        /// <summary>
        /// Shows the name of the gesture being drawn, over its strokes.
        /// </summary>
        public void UpdateGesture(InkGesturePacket gesturePacket, string gestureName, bool enableOCRPreview)
        {
            BoundingRegion region = new BoundingRegion();
            gesturePacket.StrokeCollection.ForEach(stroke => region.union(stroke.GetBoundingRegion()));
            _inkRegion = region;
            _gestureName = gestureName;
            _showPreview = enableOCRPreview;
            Refresh();
        }

        public void UpdateDeletedWord(List<InkWord> deletedWords)
        {
            _words = _words.Except(deletedWords).ToList();
            Refresh();
        }

        /// <summary>
        /// Moves the bubble to the line's bounds; callable from any thread.
        /// </summary>
        public void UpdateProperties(BoundingRegion lineRegion)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                _inkRegion = lineRegion;
                Place();
            }));
        }

        public void IndicateDrawingInProgress(TextLine line)
        {
            _inkRegion = line.GetBoundingRegion();
            _gestureName = null;
            IsDrawingInProgress = true;
        }

        /// <summary>
        /// Keeps the bubble at this place (e.g. inside the edit bubble) until it is cleared.
        /// </summary>
        public void UpdatePosition(double left, double top)
        {
            _isPinned = true;
            Left = left;
            Top = top;
        }

        /// <summary>
        /// Shows the bubble at its place also while it holds no words.
        /// </summary>
        public void DrawBubbleOutlay()
        {
            _showOutlay = true;
            Refresh();
        }

        public void Clear()
        {
            _words = new List<InkWord>();
            _gestureName = null;
            _showOutlay = false;
            _isPinned = false;
            Refresh();
        }

        public void UpdateImageButton(bool enable)
        {
            ImageInsertButton.IsEnabled = enable;
        }

        /// <summary>
        /// Shows what the bubble holds, sized to its text and placed at the ink, or hides it.
        /// </summary>
        private void Refresh()
        {
            List<string> texts = _words.Select(word => word.GetText()).ToList();
            int shown = _textEndsWithQuote ? MaxWordsViewedInPreview + 1 : MaxWordsViewedInPreview;
            string text = string.Join(" ", texts.Skip(Math.Max(0, texts.Count - shown)));
            if (texts.Count > shown)
            {
                text = "… " + text;
            }
            if (_isDrawingInProgress)
            {
                text = Resource.OCRPreview_Drawing;
            }
            else if (_gestureName != null)
            {
                text = _gestureName;
            }
            PreviewText.Text = text;
            TextInsertButton.IsEnabled = !_isDrawingInProgress && _words.Count > 0;

            if (!_isOCRPreviewEnabled || !(_isDrawingInProgress || _showOutlay || (_showPreview && (_gestureName != null || _words.Count > 0))))
            {
                Hide();
                return;
            }

            PreviewText.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            _properties.Width = Math.Min(SystemParameters.VirtualScreenWidth,
                Math.Max(_properties.MinWidth, PreviewText.DesiredSize.Width + _properties.ButtonWidth + 4 * _properties.Factor5));
            _properties.Height = _shouldBeOnTop ? _properties.BubbleRowHeightAbove : _properties.BubbleRowHeightBelow;
            Place();
            Show();
        }

        /// <summary>
        /// Puts the bubble above or below the ink, on the screen, unless it was given a place.
        /// </summary>
        private void Place()
        {
            if (!_isPinned && _inkRegion != null)
            {
                double left = _inkRegion.getLeft();
                double top = _shouldBeOnTop ? _inkRegion.getTop() - _properties.BubbleVertOffsetAbove : _inkRegion.getBottom() + _properties.BubbleVertOffsetBelow;
                Left = Math.Max(SystemParameters.VirtualScreenLeft, Math.Min(left, SystemParameters.VirtualScreenLeft + SystemParameters.VirtualScreenWidth - _properties.Width));
                Top = Math.Max(SystemParameters.VirtualScreenTop, Math.Min(top, SystemParameters.VirtualScreenTop + SystemParameters.VirtualScreenHeight - _properties.Height));
            }
        }

        private void TextInsertButton_Click(object sender, RoutedEventArgs e)
        {
            EventHandler textCommand = TextCommand;
            if (textCommand != null)
            {
                textCommand(this, e);
            }
        }

        private void ImageInsertButton_Click(object sender, RoutedEventArgs e)
        {
            EventHandler imageCommand = ImageCommand;
            if (imageCommand != null)
            {
                imageCommand(this, e);
            }
        }

        private void Bubble_MouseEnter(object sender, MouseEventArgs e)
        {
            EventHandler pointerEnter = PointerEnter;
            if (pointerEnter != null)
            {
                pointerEnter(this, e);
            }
        }

        private void Bubble_MouseLeave(object sender, MouseEventArgs e)
        {
            EventHandler pointerLeave = PointerLeave;
            if (pointerLeave != null)
            {
                pointerLeave(this, e);
            }
        }
    }
}
