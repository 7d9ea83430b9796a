using System;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Navigation;

namespace com.evritra.writeanywhere.tutorial
{
    /// <summary>
    /// The tutorial's window; WRITEit finds it by its title "TutorialWindow".
    /// </summary>
    public partial class TutorialWindow : NavigationWindow
    {
        /// <summary>
        /// Opens on the first page, which builds the rest of the chain: where a pen is present the
        /// user chooses pen or finger, else the touch prompt sets finger mode itself.
        /// </summary>
        public TutorialWindow()
        {
            InitializeComponent();
            bool hasPen = false;
            foreach (TabletDevice device in Tablet.TabletDevices)
            {
                hasPen |= device.Type == TabletDeviceType.Stylus;
            }
            Navigate(hasPen ? (TutorialPage)new TutorialTouchModeHanded() : new TutorialTouchModePrompt());
        }

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            HwndSource.FromHwnd(new WindowInteropHelper(this).Handle).AddHook(WndProc);
        }

        /// <summary>
        /// 16 (WM_CLOSE, sent when WRITEit closes) is left to Window, which closes as on its close
        /// button, and the program ends with it. 1098 is sent when WRITEit inserts ink: lParam is
        /// the ink's width, and the practice page sizes its document to it.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            if (msg == 1098 && TutorialImage.Instance != null)
            {
                TutorialImage.Instance.DocumentPageWidth = lParam.ToInt32();
                handled = true;
            }
            return IntPtr.Zero;
        }
    }
}
