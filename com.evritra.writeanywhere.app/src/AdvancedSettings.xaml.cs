using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using com.evritra.writeanywhere.Settings;
using System.Globalization;
using System.Collections.Generic;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.Core;
using System.Windows.Interop;

namespace com.evritra.writeanywhere.app
{
    public partial class AdvancedSettings : Window
    {
        private ToolTip toolTip;
        private bool isLoading;

        public AdvancedSettings()
        {
            // Set before InitializeComponent so that a ValueChanged raised while the XAML is built
            // is ignored too.
            isLoading = true;
            this.InitializeComponent();
            this.MouseLeftButtonDown += delegate (object sender, System.Windows.Input.MouseButtonEventArgs evt)
            {
                // DragMove needs the left button to be held down, which this handler guarantees.
                this.DragMove();
            };

            if (toolTip == null)
            {
                toolTip = new ToolTip();
                toolTip.StaysOpen = false;
                toolTip.IsOpen = false;
                toolTip.BorderBrush = Brushes.LightGray;
                toolTip.Background = Brushes.White;
            }
        }

        /// <summary>
        /// Method called when the close button is clicked.
        /// </summary>
        /// <param name="sender">argument not used</param>
        /// <param name="e">argument not used</param>
        private void CloseButton_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }

        /// <summary>
        /// To keep the application from stealing focus when the settings window opens.
        /// </summary>
        /// <param name="sender">argument not used</param>
        /// <param name="e">argument not used</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            //To keep the application from stealing focus when the settings window opens.
            WindowInteropHelper wndHelper = new WindowInteropHelper(this);
            // Set the extended window style so the window does not activate itself when first loaded
            int exStyle = Native.GetWindowLong(wndHelper.Handle, (int)Native.GetWindowLongFields.GWL_EXSTYLE);
            // OR keeps the window's existing extended styles and only adds no-activate.
            exStyle |= (int)Native.ExtendedWindowStyles.WS_EX_NOACTIVATE;
            Native.SetWindowLong(wndHelper.Handle, (int)Native.GetWindowLongFields.GWL_EXSTYLE, exStyle);

            // The flag must stay true until LoadSettingsLocal has set the slider, and only then be
            // cleared so user changes are saved.
            isLoading = true;
            LoadSettingsLocal();
            isLoading = false;
        }

        /// <summary>
        /// Method to load settings of new controls
        /// </summary>
        private void LoadSettingsLocal()
        {
            string value = "1.0";     // by default
            // The out parameter overwrites the initial default, so the default is assigned again
            // when the lookup fails.
            if (!SettingsManager.Instance.TryGet(SettingsKey.ManualScalingFactor,out value,SettingsLocation.Roaming)) // get the value from roaming settings
            {
                value = "1.0";    // by default
            }

            if(string.IsNullOrWhiteSpace(value))
            {
                value = "1.0";     // by default
            }

            // Parsed with the invariant culture to match how the value is saved. A stored string
            // that is not a number throws FormatException here.
            ScalingFactorSlider.Value = Convert.ToDouble(value, CultureInfo.InvariantCulture);
        }

        /// <summary>
        /// Method called when mouse leaves any slider
        /// </summary>
        /// <param name="sender">argument not used</param>
        /// <param name="e">argument not used</param>
        private void toolTip_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // Only an open tooltip is reset, and its content is cleared.
            if (toolTip != null && (toolTip.IsOpen))
            {
                toolTip.IsOpen = false;
                toolTip.StaysOpen = false;
                toolTip.Content = null;
            }
        }

        /// <summary>
        /// Method to catch mouse event
        /// </summary>
        /// <param name="sender">argument not used</param>
        /// <param name="e">argument not used</param>
        private void toolTip_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
        }

        /// <summary>
        /// To handle value change event for the scaling factor slider
        /// </summary>
        /// <param name="sender">object which called this event</param>
        /// <param name="e">argument not used</param>
        private void ScalingFactor_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            // Setting the slider from stored settings raises ValueChanged. This guard keeps that
            // from writing the value back and rescaling before the user moves the slider.
            if (isLoading)
            {
                return;
            }

            Slider slider = sender as Slider;
            // Invariant culture keeps a dot separator in settings, e.g. 1.234 is stored as "1.23".
            // The scaling helper gets the unrounded slider value, not the stored text.
            string value = string.Format(CultureInfo.InvariantCulture, "{0:0.00}", slider.Value);
            SettingsManager.Instance.Set(SettingsKey.ManualScalingFactor, value, SettingsLocation.Roaming);
            ScalingHelper.getInstance().ManualScalingFactor = Convert.ToSingle(slider.Value);
        }
    }

    [ValueConversion(typeof(double), typeof(string))]
    public class ScalingFactorValueConverter : IValueConverter
    {
        public static List<int> Values = null;

        public object Convert(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // Uses the current culture, so the label can read "1,25" where the stored setting is
            // "1.25".
            return string.Format("{0:0.00}", (double)value);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, CultureInfo culture)
        {
            // The label is display only, so no value is ever converted back.
            return DependencyProperty.UnsetValue;
        }
    }
}
