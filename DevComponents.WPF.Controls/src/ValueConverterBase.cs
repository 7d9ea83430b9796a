namespace DevComponents.WPF.Controls
{
    #region Namespace using directives
    using System;
    using System.Diagnostics.CodeAnalysis;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    #endregion

    /// <summary>
    /// A base class for converters that makes using them from XAML easier.
    /// </summary>
    /// <typeparam name="T">Type of the converter.</typeparam>
    public abstract class ValueConverterBase<T> : IValueConverter
        where T : class, new()
    {
        // The reason for Default is so external class can access the converter and thus
        // allow to subscribe to its events more easily.
        private static T _Default;

        /// <summary>
        /// Returns the default instance of the coverter.
        /// </summary>
        public static T Default
        {
            // The lazy creation has no lock, so two threads may each create an instance. This is
            // harmless only because converters hold no per-call state.
            get
            {
                if (_Default == null)
                {
                    // One cached instance exists per closed generic type, so each derived
                    // converter has its own Default.
                    _Default = new T();
                }

                return _Default;
            }
        }

        #region IValueConverter Members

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
        public abstract object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture);

        /// <summary>
        /// Converts a value.
        /// </summary>
        /// <param name="value">
        /// The value that is produced by the binding target.
        /// </param>
        /// <param name="targetType">
        /// The type to convert to.
        /// </param>
        /// <param name="parameter">
        /// The converter parameter to use.
        /// </param>
        /// <param name="culture">
        /// The culture to use in the converter.
        /// </param>
        /// <returns>
        /// A converted value. If the method returns null, the valid null value is used.
        /// </returns>
        public virtual object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Converters are one-way unless they override this method. A TwoWay binding throws
            // when the target pushes a value back.
            throw new NotImplementedException();
        }

        #endregion
    }
}
