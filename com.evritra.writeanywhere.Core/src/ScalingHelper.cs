using System;
using System.Windows;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.Core
{
    /// <summary>
    /// Converts between device pixels (what Win32 and UI Automation report) and WPF's
    /// device-independent units (1/96 inch), from the system-wide DPI.
    /// </summary>
    public class ScalingHelper
    {
        private const double DefaultDpi = 96;
        private static ScalingHelper _instance;

        private ScalingHelper()
        {
            ManualScalingFactor = 1f;
            RefreshFactors(Rect.Empty);
        }

        public static ScalingHelper getInstance()
        {
            return _instance ?? (_instance = new ScalingHelper());
        }

        public double SystemXDPI { get; private set; }
        public double SystemYDPI { get; private set; }

        /// <summary>Device pixels per WPF unit: 1.5 at 144 DPI.</summary>
        public double SystemWideDPIScaleFactor
        {
            get { return SystemXDPI / DefaultDpi; }
        }

        /// <summary>The user's correction (0.75 to 1.25) for positions in Metro apps; 1 unless set.</summary>
        public float ManualScalingFactor { get; set; }

        /// <summary>Device pixels to WPF units: 150 becomes 100 at 144 DPI.</summary>
        public double DPIValueConvert(double value)
        {
            return value / SystemWideDPIScaleFactor;
        }

        /// <summary>WPF units to device pixels: 100 becomes 150 at 144 DPI.</summary>
        public double DPIValueConvertReverse(double value)
        {
            return value * SystemWideDPIScaleFactor;
        }

        /// <summary>A Metro app's device pixels to WPF units, with the user's correction.</summary>
        public double MetroValueConvert(double value)
        {
            return DPIValueConvert(value) * ManualScalingFactor;
        }

        /// <summary>
        /// Reads the DPI again (it changes when the user changes the display scale). WPF lays the
        /// window out at the system-wide DPI, so that DPI holds wherever the window is; without a
        /// display the factors are those of 96 DPI.
        /// </summary>
        public void RefreshFactors(Rect windowRectangle)
        {
            try
            {
                Point dpi = Native.GetScreenDpi();
                SystemXDPI = dpi.X > 0 ? dpi.X : DefaultDpi;
                SystemYDPI = dpi.Y > 0 ? dpi.Y : DefaultDpi;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ScalingHelper cannot read the screen DPI: ", ex);
                SystemXDPI = SystemYDPI = DefaultDpi;
            }
        }
    }
}
