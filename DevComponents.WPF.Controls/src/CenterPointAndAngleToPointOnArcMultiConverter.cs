namespace DevComponents.WPF.Controls
{
    using System;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Value converter used to set draw custom clock but still be able to bind it to time.
    /// </summary>
    internal class CenterPointAndAngleToPointOnArcMultiConverter : IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Anything other than a Point in the first slot, or other than a double in the others
            // (a binding not yet resolved gives DependencyProperty.UnsetValue), gives the origin.
            if (values[0] == null || values[0].GetType() != typeof(Point)
                || !(values[1] is double) || (values.Length > 2 && !(values[2] is double)))
                return new Point(0, 0);
            Point centerPoint = (Point)values[0];

            double value = (double)values[1];
            Size radius;
            // A third value sets an equal radius on both axes. Without it the center coordinates
            // are used as the radii.
            if (values.Length > 2)
            {
                double radiusLength = (double)values[2];
                radius = new Size(radiusLength, radiusLength);
            }
            else
                radius = new Size(centerPoint.X, centerPoint.Y);

            // Exactly 1 is nudged below a full turn, so the end point stays distinct from the
            // start.
            if (value == 1) value = .9999999;
            double angle = 2 * Math.PI * value;
            double x = radius.Width * Math.Sin(angle) + centerPoint.X;
            double y = -radius.Height * Math.Cos(angle) + centerPoint.Y;
            return new Point(x, y);
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
