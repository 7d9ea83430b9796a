namespace DevComponents.WPF.Controls
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    /// <summary>
    /// Binds a property of an element to a property of a source object in one call.
    /// </summary>
    public static class BindingExtension
    {
        /// <summary>
        /// Binds targetProperty of target to the property path of source (one way unless another
        /// mode is given), through converter when one is given.
        /// </summary>
        public static void Bind(this DependencyObject target, DependencyProperty targetProperty, object source, string path, BindingMode mode = BindingMode.OneWay, IValueConverter converter = null)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding(path) { Source = source, Mode = mode, Converter = converter });
        }

        /// <summary>
        /// Binds targetProperty of target to the dependency property sourceProperty of source.
        /// </summary>
        public static void Bind(this DependencyObject target, DependencyProperty targetProperty, object source, DependencyProperty sourceProperty, BindingMode mode = BindingMode.OneWay)
        {
            BindingOperations.SetBinding(target, targetProperty, new Binding { Path = new PropertyPath(sourceProperty), Source = source, Mode = mode });
        }
    }

    /// <summary>
    /// Helpers for dependency property values and converter parameters.
    /// </summary>
    public static class Extensions
    {
        /// <summary>
        /// True when nothing has set the property on element: its value is the property's default
        /// or, when includeDefaultStyle is true, comes from the element's default (theme) style.
        /// A local value, a binding, a style or an inherited value counts as set.
        /// </summary>
        public static bool IsUnsetValue(this DependencyProperty property, DependencyObject element, bool includeDefaultStyle)
        {
            return includeDefaultStyle
                ? property.IsUnsetValue(element, BaseValueSource.Default, BaseValueSource.DefaultStyle)
                : property.IsUnsetValue(element, BaseValueSource.Default);
        }

        /// <summary>
        /// True when the value of the property on element comes from one of unsetSources.
        /// </summary>
        public static bool IsUnsetValue(this DependencyProperty property, DependencyObject element, params BaseValueSource[] unsetSources)
        {
            return Array.IndexOf(unsetSources, DependencyPropertyHelper.GetValueSource(element, property).BaseValueSource) >= 0;
        }

        /// <summary>
        /// Converts a number, or its text in the invariant culture as XAML writes it, to a double.
        /// Null gives 0; text that is no number throws a FormatException.
        /// </summary>
        public static double ToDouble(this object value)
        {
            return Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }
    }
}
