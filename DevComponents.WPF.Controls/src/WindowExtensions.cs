namespace DevComponents.WPF.Controls
{
    using System;
    using System.Runtime.InteropServices;
    using System.Windows;
    using System.Windows.Interop;
    using System.Windows.Media;

    /// <summary>
    /// Window frame calls of the Desktop Window Manager and the visual styles API (Windows Vista
    /// and later).
    /// </summary>
    public static class WindowExtensions
    {
        private const int WTA_NONCLIENT = 1;
        private const uint WTNCA_NODRAWCAPTION = 1;
        private const uint WTNCA_NODRAWICON = 2;

        [StructLayout(LayoutKind.Sequential)]
        private struct MARGINS
        {
            public int Left, Right, Top, Bottom;
        }

        [StructLayout(LayoutKind.Sequential)]
        private struct WTA_OPTIONS
        {
            public uint Flags, Mask;
        }

        [DllImport("dwmapi.dll", PreserveSig = false)]
        private static extern bool DwmIsCompositionEnabled();

        [DllImport("dwmapi.dll")]
        private static extern int DwmExtendFrameIntoClientArea(IntPtr hwnd, ref MARGINS margins);

        [DllImport("uxtheme.dll")]
        private static extern int SetWindowThemeAttribute(IntPtr hwnd, int attribute, ref WTA_OPTIONS options, int size);

        /// <summary>
        /// Extends the glass frame into the client area by margin (device-independent units) and
        /// makes the window's background transparent so the glass shows there. Returns false, and
        /// changes nothing, while the window has no handle or desktop composition is off.
        /// </summary>
        public static bool ExtendFrameIntoClientArea(this Window window, Thickness margin)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero || !DwmIsCompositionEnabled())
            {
                return false;
            }
            var source = HwndSource.FromHwnd(hwnd);
            var toDevice = source.CompositionTarget.TransformToDevice;
            window.Background = Brushes.Transparent;
            source.CompositionTarget.BackgroundColor = Colors.Transparent;
            var margins = new MARGINS
            {
                Left = (int)Math.Round(margin.Left * toDevice.M11),
                Right = (int)Math.Round(margin.Right * toDevice.M11),
                Top = (int)Math.Round(margin.Top * toDevice.M22),
                Bottom = (int)Math.Round(margin.Bottom * toDevice.M22),
            };
            return DwmExtendFrameIntoClientArea(hwnd, ref margins) >= 0;
        }

        /// <summary>
        /// Stops the title bar from drawing the window's icon and/or title. A window without a
        /// handle yet gets this as soon as its handle is created.
        /// </summary>
        public static void HideWindowIconAndTitle(this Window window, bool hideIcon, bool hideTitle)
        {
            var hwnd = new WindowInteropHelper(window).Handle;
            if (hwnd == IntPtr.Zero)
            {
                window.SourceInitialized += (s, e) => window.HideWindowIconAndTitle(hideIcon, hideTitle);
                return;
            }
            var options = new WTA_OPTIONS
            {
                Flags = (hideIcon ? WTNCA_NODRAWICON : 0) | (hideTitle ? WTNCA_NODRAWCAPTION : 0),
                Mask = WTNCA_NODRAWICON | WTNCA_NODRAWCAPTION,
            };
            SetWindowThemeAttribute(hwnd, WTA_NONCLIENT, ref options, Marshal.SizeOf(typeof(WTA_OPTIONS)));
        }
    }
}
