/*
 * Maps a fraction of a full turn to a point on an ellipse that fills a box twice its radius in
 * size, starting at the top and going clockwise.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    internal class NormalizedValueToPointOnCircleConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Size radius = new Size(.5, .5);
            // When a parameter is given it is read with Size.Parse; without one the radius is 0.5,
            // so points fall inside the unit square.
            if (parameter != null) radius = Size.Parse((string)parameter);

            double normalizedValue = (double)value; // [0..1]
            // A full turn is moved to .9999, which gives a point just left of the top instead of
            // the same point as 0.
            if (normalizedValue == 1) normalizedValue = .9999;
            double valueInRadians = 2 * Math.PI * normalizedValue; // [0..2Pi]

            // For 0.5 with the default radius, the angle is π, so x = 0.5·0 + 0.5 = 0.5 and y =
            // 0.5 + 0.5 = 1, the bottom center.
            double x = radius.Width * Math.Sin(valueInRadians) + radius.Width;
            double y = -radius.Height * Math.Cos(valueInRadians) + radius.Height;

            return new Point(x, y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
