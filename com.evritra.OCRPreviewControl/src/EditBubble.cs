using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using com.evritra.rallazo.pil.gesture;

namespace com.evritra.OCRPreviewControl
{
    /// <summary>
    /// The area written in after a lasso (over the selection) or a chevron (above a downward one,
    /// below an upward one), drawn under the ink on the canvas; the OCR preview is placed in it.
    /// Left and Top are in the coordinates of the ink and of the canvas rectangle given to Update.
    /// </summary>
    public class EditBubble : Border
    {
        private const double DEFAULTHEIGHT = 200d;
        private const string DEFAULTBKCOLOR = "#80EBEBEB";
        private const string DEFAULTBORDERCOLOR = "#FF585858";

        private readonly Canvas _canvas;
        private readonly GestureType _gestureType;
        private Rect _canvasRect;

        public EditBubble(Canvas canvas, GestureType gestureType)
        {
            _canvas = canvas;
            _gestureType = gestureType;
            Background = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTBKCOLOR));
            BorderBrush = new SolidColorBrush((Color)ColorConverter.ConvertFromString(DEFAULTBORDERCOLOR));
            BorderThickness = new Thickness(1d);
            // The ink canvas above it takes the pen.
            IsHitTestVisible = false;
            Visibility = Visibility.Collapsed;
        }

        public double Left { get; set; }

        public double Top { get; set; }

        /// <summary>
        /// Places the bubble at the gesture's bounds, at least as wide as they are, inside the canvas.
        /// </summary>
        public void Update(Rect canvasRect, Rect boundingRegion)
        {
            _canvasRect = canvasRect;
            Width = Math.Min(canvasRect.Width, Math.Max(double.IsNaN(Width) ? 0d : Width, boundingRegion.Width));
            Height = Math.Min(canvasRect.Height, Math.Max(DEFAULTHEIGHT, 2d * boundingRegion.Height));
            double left = boundingRegion.Left + (boundingRegion.Width - Width) / 2d;
            double top = boundingRegion.Top + (boundingRegion.Height - Height) / 2d;
            if (GestureType.STROKE_INSERT == _gestureType)
            {
                top = boundingRegion.Bottom - Height;
            }
            else if (GestureType.STROKE_INSERT_MODIFIER == _gestureType)
            {
                top = boundingRegion.Top;
            }
            Left = Math.Max(canvasRect.Left, Math.Min(left, canvasRect.Right - Width));
            Top = Math.Max(canvasRect.Top, Math.Min(top, canvasRect.Bottom - Height));
        }

        /// <summary>
        /// Shows the bubble at Left and Top; called again after they change.
        /// </summary>
        public void Draw()
        {
            Margin = new Thickness(Left - _canvasRect.Left, Top - _canvasRect.Top, 0, 0);
            if (!_canvas.Children.Contains(this))
            {
                Panel.SetZIndex(this, -1);
                _canvas.Children.Add(this);
            }
            Visibility = Visibility.Visible;
        }

        public void Destroy()
        {
            _canvas.Children.Remove(this);
            Visibility = Visibility.Collapsed;
        }
    }
}
