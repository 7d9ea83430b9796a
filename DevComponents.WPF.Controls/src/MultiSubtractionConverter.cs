namespace DevComponents.WPF.Controls
{
    using System;
    using System.Linq;
    using System.Windows.Data;
    /// <summary>
    /// Multiplies all values by -1 to make it negative. Because MultiBinding converters do not get parameter we assume multiplied is -1.
    /// </summary>
    public class MultiSubtractionConverter : IMultiValueConverter
    {
        /// <summary>
        /// This is a shared instance for XAML. The converter has no state.
        /// </summary>
        public static readonly MultiSubtractionConverter Default = new MultiSubtractionConverter();
        /// <summary>
        /// Converts source values to a value for the binding target. The data binding engine calls this method when it propagates the values from source bindings to the binding target.
        /// </summary>
        /// <param name="values">The array of values that the source bindings in the <see cref="T:System.Windows.Data.MultiBinding"/> produces.
        /// The value <see cref="F:System.Windows.DependencyProperty.UnsetValue"/> indicates that the source binding has no value to provide for conversion.
        /// </param>
        /// <param name="targetType">The type of the binding target property.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter. This argument is not used, and should be set to <see cref="T:System.Windows.DependencyProperty"/>.
        /// </param>
        /// <returns>
        /// A converted value.If the method returns null, the valid null value is used.
        /// </returns>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The target type picks the cast. Each bound value must already be exactly that type,
            // or Cast throws. UnsetValue will also throw.
            if (targetType == typeof(double))
            {
                // This is the negated sum. For example, values 2 and 3 give -5.
                return values.Cast<double>().Sum() * -1;
            }
            if (targetType == typeof(decimal))
            {
                return values.Cast<decimal>().Sum() * -1;
            }
            if (targetType == typeof(int))
            {
                return values.Cast<int>().Sum() * -1;
            }
            if (targetType == typeof(long))
            {
                return values.Cast<long>().Sum() * -1;
            }

            // For other target types the first value passes through unchanged. Empty values throw.
            return values[0];
        }
        /// <summary>
        /// Converts a binding target value to the source binding values.
        /// </summary>
        /// <param name="value">The value that the binding target produces.</param>
        /// <param name="targetTypes">The array of types to convert to. The array length indicates the number and types of values that are suggested for the method to return.</param>
        /// <param name="parameter">The converter parameter to use.</param>
        /// <param name="culture">The culture to use in the converter. This argument is not used, and should be set to <see cref="T:System.Windows.DependencyProperty"/>.
        /// </param>
        /// <returns>
        /// An array of values that have been converted from the target value back to the source values.
        /// </returns>
        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
