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
    }
}
