namespace DevComponents.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;

    /// <summary>
    /// Converts false to Collapsed and any other value (true, null) to Visible; back, Visible
    /// gives true and the rest false.
    /// </summary>
    public class BooleanToVisibilityConverter : ValueConverterBase<BooleanToVisibilityConverter>
    {
        public override object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as bool? == false ? Visibility.Collapsed : Visibility.Visible;
        }

        public override object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value as Visibility? == Visibility.Visible;
        }
    }
}
