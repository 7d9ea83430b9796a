using System.Windows;

namespace com.evritra.utilities.Utility
{
    public static class RectangleUtility
    {
        /// <summary>
        /// True for a rectangle on the screen's positive quarter with a size: Left and Top at least
        /// 0, Width and Height above 0. An empty rectangle never passes.
        /// </summary>
        public static bool IsAValidRect(Rect rect)
        {
            return !rect.IsEmpty && rect.Left >= 0 && rect.Top >= 0 && rect.Width > 0 && rect.Height > 0;
        }

        /// <summary>
        /// True when the two differ in place or size.
        /// </summary>
        public static bool TheseRectanglesAreSizedDifferently(Rect rect1, Rect rect2)
        {
            return rect1.Top != rect2.Top || rect1.Left != rect2.Left || rect1.Width != rect2.Width || rect1.Height != rect2.Height;
        }
    }
}
