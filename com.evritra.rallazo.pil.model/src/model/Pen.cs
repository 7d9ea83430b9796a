using Windows.UI;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// Colour, width and customised property of the ink a stroke is drawn with. The colour reads as
    /// a Color or as its 32-bit ARGB value, which is negative when alpha is 128 or more: opaque black
    /// is -16777216.
    /// </summary>
    public class Pen
    {
        public Pen() : this(Colors.Black, 1.0, "Default", MotionEvent.SourceType.Pen)
        {
        }

        public Pen(Color color, double width, string customizedProperty, MotionEvent.SourceType source)
        {
            RGBcolor = color;
            LineWidth = width;
            CustomizedProperty = customizedProperty;
        }

        public Pen(int color, double width, string customizedProperty, MotionEvent.SourceType source)
            : this(Color.FromArgb((byte)(color >> 24), (byte)(color >> 16), (byte)(color >> 8), (byte)color), width, customizedProperty, source)
        {
        }

        public Color RGBcolor { get; private set; }
        public double LineWidth { get; private set; }
        public string CustomizedProperty { get; private set; }

        public int IntColor
        {
            get { return (RGBcolor.A << 24) | (RGBcolor.R << 16) | (RGBcolor.G << 8) | RGBcolor.B; }
        }
    }
}
