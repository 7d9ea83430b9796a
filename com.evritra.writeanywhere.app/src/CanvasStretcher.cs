using System.Windows;
using com.evritra.OCRPreviewControl;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Stretches the edit bubble, inside the canvas, while the pen writes at or past its edges, and
    /// tells whether the bubble then sticks out of the writeable indicator it was opened in: that
    /// indicator is set to Aware, so its border does not run through the bubble.
    /// </summary>
    public class CanvasStretcher
    {
        /// <summary>
        /// How far from the bubble the pen still writes in it, and how far the bubble reaches past
        /// the pen once stretched.
        /// </summary>
        private const double WRITINGMARGIN = 50d;

        private readonly EditBubble _editBubble;
        private readonly Rect _canvasRect;
        private readonly WriteableIndicator _writeableIndicator;
        private Point _lastPoint;

        public CanvasStretcher(EditBubble editBubble, Rect canvasRect, WriteableIndicator writeableIndicator)
        {
            _editBubble = editBubble;
            _canvasRect = canvasRect;
            _writeableIndicator = writeableIndicator;
        }

        private Rect BubbleRect
        {
            get { return new Rect(_editBubble.Left, _editBubble.Top, _editBubble.Width, _editBubble.Height); }
        }

        /// <summary>
        /// True when the point lies in the bubble or within the margin around it, on the canvas; the
        /// point is kept for AdjustCanvas.
        /// </summary>
        public bool IsPointInWritingRange(com.evritra.utilities.LinearInterpolation.Point point)
        {
            Rect range = BubbleRect;
            range.Inflate(WRITINGMARGIN, WRITINGMARGIN);
            range.Intersect(_canvasRect);
            _lastPoint = new Point(point.X, point.Y);
            return range.Contains(_lastPoint);
        }

        /// <summary>
        /// Grows the bubble to reach the margin past the last point, redraws it, and returns whether
        /// it now sticks out of the indicator.
        /// </summary>
        public bool AdjustCanvas()
        {
            Rect bubbleRect = BubbleRect;
            bubbleRect.Union(new Rect(_lastPoint.X - WRITINGMARGIN, _lastPoint.Y - WRITINGMARGIN, 2d * WRITINGMARGIN, 2d * WRITINGMARGIN));
            bubbleRect.Intersect(_canvasRect);
            _editBubble.Left = bubbleRect.Left;
            _editBubble.Top = bubbleRect.Top;
            _editBubble.Width = bubbleRect.Width;
            _editBubble.Height = bubbleRect.Height;
            _editBubble.Draw();
            return WriteableIndicator.AdjustWriteableIndicator(bubbleRect, _writeableIndicator);
        }
    }
}
