/*
 * Turns a center point and a fraction of a full turn into a point on an ellipse around that
 * center. The ellipse's radii equal the center's own X and Y, and the angle runs clockwise from
 * the top.
 */
namespace DevComponents.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Value converter used to set draw custom clock but still be able to bind it to time.
    /// </summary>
    internal class CenterPointToPointOnArcConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value gives the origin.
            if (value == null)
                return new Point(0, 0);
            Point centerPoint = (Point)value;
            double normalizedValue = 0;
            // The fraction comes from the converter parameter: a double is used as is, and
            // anything else is cast to string and parsed with the en-US number format.
            if (parameter is double)
            {
                normalizedValue = (double)parameter;
            }
            else
                normalizedValue = double.Parse((string)parameter, CultureInfo.GetCultureInfo("en-US"));
            double angle = 2 * Math.PI * normalizedValue;
            // With center (50,50) and parameter 0.25 the angle is π/2, giving x = 50·1 + 50 = 100
            // and y = −50·0 + 50 = 50, the rightmost point.
            double x = centerPoint.X * Math.Sin(angle) + centerPoint.X;
            double y = -centerPoint.Y * Math.Cos(angle) + centerPoint.Y;
            return new Point(x, y);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
