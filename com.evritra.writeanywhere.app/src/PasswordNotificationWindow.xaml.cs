using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Imaging;
using System.Windows.Threading;
using System.Windows.Media.Animation;
using System.Drawing;
using System.Windows.Media.TextFormatting;
using System.Windows.Interop;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;



namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for PasswordNotificationWindow.xaml
    /// Shows a short notice, counts down a timer and then fades itself out.
    /// </summary>
    public partial class PasswordNotificationWindow : Window
    {

        /// <summary>
        /// Init the time it takes to hide the window.
        /// </summary>
        private const int initialShowTime = 3000;

        private const int GWL_EXSTYLE = -20;

        private const int WS_EX_NOACTIVATE = 0x08000000;

        /// <summary>
        /// Counts down the time the window is shown before it starts fading out.
        /// </summary>
        private DispatcherTimer initialShowTimer;

        /// <summary>
        /// Whether or not the user has opted out.
        /// </summary>
        private bool _isOptedOut;

        /// <summary>
        /// Should we just close NOW?
        /// </summary>
        private bool _forceClose;

        /// <summary>
        /// Opacity applied when the fade animation completes.
        /// </summary>
        private double _endOpacity;

        /// <summary>
        /// Whether the user is interacting with the opt out check box.
        /// </summary>
        private bool tryingToInteract;

        /// <summary>
        /// Constructor
        /// </summary>
        public PasswordNotificationWindow()
        {
            InitializeComponent();
            CreateBangIcon();
            InitializeTimer();
            InitializeAnimations();

        }

        private void InitializeTimer()
        {
            initialShowTimer = new DispatcherTimer();
            initialShowTimer.Tick += initialShowTimer_Tick;
            // Visible at full opacity for 3000 ms, then the 4 s fade, so an untouched notice is
            // gone about 7 s after Show.
            initialShowTimer.Interval = new TimeSpan(0, 0, 0, 0, initialShowTime);

        }

        /// <summary>
        /// The show time has passed, start fading out.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        void initialShowTimer_Tick(object sender, EventArgs e)
        {
            // Stopping here makes the tick fire once per showing; Show starts the timer again.
            initialShowTimer.Stop();
            InitiateFadeOut();
 
            
        }


        private void CreateBangIcon()
        {
            Icon sysIcon = SystemIcons.Warning;
            // The native warning icon is turned into a WPF bitmap so the Image element can display
            // it.
            BitmapSource bangIcon = System.Windows.Interop.Imaging.CreateBitmapSourceFromHIcon(sysIcon.Handle, Int32Rect.Empty, System.Windows.Media.Imaging.BitmapSizeOptions.FromEmptyOptions());
            if (bangWarning != null)
            {
                bangWarning.Source = bangIcon;
            }
        }

        /// <summary>
        /// Creates the fade out animation and its clock.
        /// </summary>
        private void InitializeAnimations()
        {
            InitializeFadeOutAnimation();
        }



        private Label iconLabel = new Label();

        private void InitializeFadeOutAnimation()
        {
            CreateNewFinishClock();
            BuildFinishClock();
        }

        private void CreateNewFinishClock()
        {
            // FillBehavior.Stop drops the animated value when the fade ends, so the window falls
            // back to its local Opacity unless that is set in Completed.
            animation = new System.Windows.Media.Animation.DoubleAnimation
            {
                From = 1.0,
                To = 0.0,
                Duration = TimeSpan.FromSeconds(4.0),
                FillBehavior = FillBehavior.Stop


            };


        }

        private void BuildFinishClock()
        {
            // Registered before animation_Completed, so the local opacity is already at
            // _endOpacity when Hide runs.
            animation.Completed += new EventHandler((s, a) =>
            {
                this.Opacity = _endOpacity;
            });
            animation.Completed += animation_Completed;


            //Create a clock out of our fade out animation.
            animationClock = animation.CreateClock();

        }





        /// <summary>
        /// Loaded event.  Used to keep this notification window from taking focus.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            UnFocusCurrentWindow();
        }

        private void UnFocusCurrentWindow()
        {

            WindowInteropHelper wih = new WindowInteropHelper(this);

            // Adding WS_EX_NOACTIVATE to the extended style keeps clicks on the notice from taking
            // activation away from the window the user is typing in.
            int exStyle = Native.GetWindowLong(wih.Handle, GWL_EXSTYLE);
            exStyle = exStyle | WS_EX_NOACTIVATE;

            Native.SetWindowLong(wih.Handle, GWL_EXSTYLE, exStyle);


        }


        public new void Show()
        {

            // Per-showing state is reset so a reused window doesn't carry over a forced close or
            // an opt-out from an earlier showing.
            tryingToInteract = false;
            _forceClose = false;
            _optedOutThisSession = false;
            // A hidden window is left at opacity 0, so it must be made opaque again before
            // showing.
            Opacity = 1;
            base.Show();
            initialShowTimer.Start();
 
        }

        /// <summary>
        /// Manual speedy close.
        /// </summary>
        public new void Hide()
        {


            // Unless the close button was used, the tick is cleared, so a notice hidden by the
            // fade never keeps an opt-out.
            if (!_forceClose && PasswordOptOut != null)
            {
                PasswordOptOut.IsChecked = false;
            }

            if ((PasswordOptOut != null && PasswordOptOut.IsChecked != null && PasswordOptOut.IsChecked.Value) && tryingToInteract && !_forceClose)
            {
                return;
            }


            if (animationClock != null)
            {

                // Stopping the clock keeps a running fade from calling Hide again later.
                animationClock.Controller.Stop();
            }

            Opacity = 0;
            base.Hide();
        }


        /// <summary>
        /// Mouse clicking, or holding the mouse down will stop the clocks.
        /// </summary>
        private void StopTheClocks()
        {
            if (initialShowTimer.IsEnabled)
            {
                initialShowTimer.Stop();
            }
            // Stopping the clock removes its animated opacity; the lines below pin the window at
            // full opacity so a click leaves it visible.
            animationClock.Controller.Stop();

            animation.To = 1.0;
            // If Completed still fires, this keeps the window opaque rather than clearing it.
            _endOpacity = 1.0;//toOpacity - full opacity.
            this.Opacity = 1.0;//toOpacity - full opacity.



        }

        /// <summary>
        ///To be performed when the timer reaches a certain point...
        /// </summary>
        public void InitiateFadeOut()
        {
            if (animation != null)
            {
                _endOpacity = 0.0;
                // A new animation and clock are built for each fade, so a fade that a click
                // stopped earlier can run again from full opacity.
                InitializeAnimations();
                animation.To = 0.0;
                ApplyAnimationClock(OpacityProperty, animationClock);
                animationClock.Controller.Begin();

            }


        }


        private void PasswordNotificationClose_Click(object sender, RoutedEventArgs e)
        {
            // Marks the close as forced so Hide keeps the box's state and doesn't bail out early.
            _forceClose = true;
            Hide();

            // The opt-out is only reported when the box was ticked during this showing and the
            // user closed with the button.
            if (_optedOutThisSession && PasswordOptOutClick != null)
            {
                PasswordOptOutClick(sender, e);
            }
        }


        private DoubleAnimation animation;
        private AnimationClock animationClock;

        private void thisWindow_MouseDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            // Cleared on every click; only a click whose sender is the opt-out box marks it as an
            // interaction.
            tryingToInteract = false;
            //click hides the animation.
            try
            {
                Button b = sender as Button;
                if (PasswordNotificationCloseButton == b)
                {
                    _forceClose = true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Not getting it just right", ex);
            }


            try
            {
                CheckBox c = sender as CheckBox;
                if (PasswordOptOut == c)
                {
                    tryingToInteract = true;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Not getting it just right", ex);
            }





            // Any click on the window halts the countdown and fade, which is what keeps the notice
            // visible.
            StopTheClocks();


        }

        private void thisWindow_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
        }


        private void animation_Completed(object sender, EventArgs e)
        {


            Hide();
        }



        public bool IsOptedOut
        {
            get
            {
                _isOptedOut = false;
                bool? b = PasswordOptOut.IsChecked;

                // An indeterminate box counts as not opted out.
                if (b == null)
                {
                    _isOptedOut = false;
                }
                else
                {
                    _isOptedOut = (bool)b;
                }
                return _isOptedOut;
            }
        }

        /// <summary>
        /// Raised when the window is closed after the user opted out.
        /// </summary>
        public event EventHandler<RoutedEventArgs> PasswordOptOutClick;
        private bool _optedOutThisSession;

        private void PasswordOptOut_Checked(object sender, RoutedEventArgs e)
        {
            // Toggling the box also stops the fade so the user can finish choosing before the
            // notice closes.
            StopTheClocks();
            _optedOutThisSession = true;
        }

        private void PasswordOptOut_Unchecked(object sender, RoutedEventArgs e)
        {


            StopTheClocks();
            _optedOutThisSession = false;



        }
    }
}
