namespace DevComponents.WPF.Controls
{
    using System;

    using System.Windows.Media;

    /// <summary>
    /// Value converter used to set a new brush opacity.
    /// </summary>
    public class BrushOpacityConverter : ValueConverterBase<BrushOpacityConverter>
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
        public override object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var brush = value as Brush;
            // A non-brush value or a missing parameter returns the input unchanged.
            if (brush == null || parameter == null) return value;

            double param = parameter.ToDouble();
            // An equal opacity returns the same instance and avoids a clone.
            if (brush.Opacity == param) return brush;

            // A clone is needed because the source brush may be shared or frozen, and setting
            // Opacity on a frozen brush throws.
            var clone = brush.Clone();
            clone.Opacity = param;
            return clone;
        }
    }
}
