namespace DevComponents.WPF.Controls
{
    using System;
    using System.Reflection;
    using System.Windows;

    /// <summary>
    /// Represents converter that either adds parameter to integer or double or does first parameter concatenation if the value is string.
    /// The string concatenation is done only if value parameter has has method named like so: <c>public static string op_Addition(string s1, object s2)</c>
    /// </summary>
    public class AdditionConverter : ValueConverterBase<AdditionConverter>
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
            // A null source yields int 0 whatever the target type is.
            if (value == null) return 0;

            Type valueType = value.GetType();
            // The parameter is converted before any type test, so an invalid parameter fails even
            // for types that would not use it.
            double par = parameter.ToDouble();

            // specific handling of couple of known types
            if (valueType == typeof(double)) return ((double)value) + par;
            // An int input returns a double, because it is added to a double parameter. For
            // example, 3 with "2" gives 5.0.
            if (valueType == typeof(int)) return ((int)value) + par;
            if (valueType == typeof(Thickness))
            {
                var val = (Thickness)value;
                return new Thickness(val.Left + par, val.Top + par, val.Right + par, val.Bottom + par);
            }
            if (valueType == typeof(CornerRadius))
            {
                var val = (CornerRadius)value;
                return new CornerRadius(val.TopLeft + par, val.TopRight + par, val.BottomRight + par, val.BottomLeft + par);
            }
            if (valueType == typeof(Point))
            {
                var val = (Point)value;
                return new Point(val.X + par, val.Y + par);
            }
            if (valueType == typeof(Size))
            {
                var val = (Size)value;
                return new Size(val.Width + par, val.Height + par);
            }
            if (valueType == typeof(Rect))
            {
                var val = (Rect)value;
                return new Rect(new Point(val.Left + par, val.Top + par), new Point(val.Right + par, val.Bottom + par));
            }


            string addOperatorName = "op_Addition";
            // Any type with a public static op_Addition (a user-defined + operator) is a fallback.
            var addOperator = valueType.GetMethod(addOperatorName, BindingFlags.Static | BindingFlags.Public);
            if (addOperator != null)
            {
                // The operator is passed the double par as its second argument. An operator whose
                // second parameter is not compatible with double throws on Invoke.
                return addOperator.Invoke(null, new[] { value, par });
            }
            // Every other value type is an error here, not a pass-through.
            throw new InvalidOperationException(String.Format("Don't know how to add to object of type {0}", valueType));
        }
    }
}
