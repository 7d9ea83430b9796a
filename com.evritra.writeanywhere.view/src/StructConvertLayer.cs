namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Converts the Windows Runtime value types of the ink model into their WPF counterparts.
    /// </summary>
    public static class StructConvertLayer
    {
        public static System.Windows.Media.Color ColorMetroConvert(Windows.UI.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
