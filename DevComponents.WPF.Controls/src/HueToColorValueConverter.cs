namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows.Media;

    /// <summary>
    /// Value converter used to convert hue to scale. It converts hue values to Hsv colors.
    /// </summary>
    public class HueToColorValueConverter : ValueConverterBase<HueToColorValueConverter>
    {
        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">
        /// The value produced by the binding source.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="targetType">
        /// The type of the binding target property.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public override object Convert(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // The value must be a boxed double, or the cast throws. Saturation and value are fixed
            // at 1, which gives the full, bright colour for the hue.
            var hue = (double)value;
            HsvColor hsv = new HsvColor(hue, 1, 1);
            return hsv.ToRgb();
        }
        /// <summary>
        /// Converts back the value from Color to Hue.
        /// </summary>
        /// <param name="value">The value that is produced by the binding target.</param>
        /// <param name="targetType">The type to convert to.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter.</param>
        /// <returns></returns>
        public override object ConvertBack(object value, Type targetType, Object parameter, System.Globalization.CultureInfo culture)
        {
            // Only the hue comes back. Saturation and brightness of the colour are lost.
            Color rgb = (Color)value;
            var hsv = HsvColor.FromRgb(rgb);
            return hsv.H;
        }
    }
}
