namespace DevComponents.WPF.Controls
{
    using System;
    using System.Linq;
    using System.Windows.Data;

    /// <summary>
    /// Adds all values and multiplies the sum by the converter parameter. When no parameter is given the multiplier is 1.
    /// </summary>
    public class MultiAdditionConverter : IMultiValueConverter
    {
        public static readonly MultiAdditionConverter Default = new MultiAdditionConverter();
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
            // A null parameter means a multiplier of 1. For example, values 2 and 3 with "0.5"
            // give 2.5.
            double multiplier = parameter == null ? 1 : parameter.ToDouble();
            if (targetType == typeof(double))
            {
                return values.Cast<double>().Sum() * multiplier;
            }
            if (targetType == typeof(decimal))
            {
                return values.Cast<decimal>().Sum() * (decimal)multiplier;
            }
            if (targetType == typeof(int))
            {
                // The int and long results are truncated toward zero after the double multiply.
                // For example, 5 * 0.5 gives 2.
                return (int)(values.Cast<int>().Sum() * multiplier);
            }
            if (targetType == typeof(long))
            {
                return (long)(values.Cast<long>().Sum() * multiplier);
            }

            // For any other target type the first value is returned without scaling.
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
