/*
 * A WPF tool window that covers the top of the desktop work area. Its toolbar clicks are mostly
 * re-raised as public events for an owning controller. It also captures screen regions to PNG
 * files and the clipboard, runs a fullscreen expander whose hover banner can be dragged by mouse,
 * stylus or touch, and keeps itself from taking activation. A close request becomes a hide:
 * OnClosing cancels it, sets isClosing and raises OnionSkinClosed, and a later Show clears the
 * flag. _isFullscreen is written by the expander handlers, ControlHoverSensor and the fullscreen
 * methods, and moveVector carries the grab offset from a press to the moves that follow it.
 */
using com.evritra.utilities;
using com.evritra.utilities.Resources.Strings;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Shell;
using System.Windows.Threading;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for OnionSkinWindow.xaml
    /// </summary>
    public partial class OnionSkinWindow : Window
    {
        //public events for the app interaction
        public event EventHandler<EventArgs> OnionSkinShown;
        /// <summary>
        /// Raised from OnClosing with the same CancelEventArgs, so a subscriber that sets Cancel
        /// stops this window from hiding.
        /// </summary>
        public event EventHandler<System.ComponentModel.CancelEventArgs> OnionSkinClosing;
        /// <summary>
        /// Raised from OnClosing after a deferred close has hidden the window, and again from
        /// OnClosed when the window is really closed.
        /// </summary>
        public event EventHandler<EventArgs> OnionSkinClosed;

        //the icons
        public event EventHandler<RoutedEventArgs> OnionSkinMinimizeClick;
        public event EventHandler<RoutedEventArgs> OnionSkinMinimizeOnAllNotesClick;
        public event EventHandler<RoutedEventArgs> OnionSkinExitClick;
        public event EventHandler<RoutedEventArgs> OnionSkinSaveClick;
        public event EventHandler<RoutedEventArgs> OnionSkinFeedbackClick;
        public event EventHandler<RoutedEventArgs> OnionNewCanvasClick;
        public event EventHandler<RoutedEventArgs> OnionSkinSaveLocationClick;
        public event EventHandler<RoutedEventArgs> OnionSkinCopyInkClick;
        public event EventHandler<RoutedEventArgs> OnionSkinClearClick;
        /// <summary>
        /// Carries the slider's new value each time it changes, including changes made through
        /// SetInkCanvasAndSliderOpacity.
        /// </summary>
        public event EventHandler<double> OnionSkinOpacityChanged;
        public event EventHandler<WindowState> OnionSkinWindowStateChanged;
        public event EventHandler<EventArgs> OnionSkinWindowLocationChanged;
        public event EventHandler<RoutedEventArgs> OnionSkinSettingsClick;
        public event EventHandler<EventArgs> OnionSkinWindowActivated;

        public event EventHandler<RoutedEventArgs> OnionSkinCropClick;
        public event EventHandler<RoutedEventArgs> OnionFullscreenClick;
        public event EventHandler<RoutedEventArgs> OnionNormalStateClick;
        public event EventHandler<RoutedEventArgs> OnionSkinFeaturesClick;
        public event EventHandler<RoutedEventArgs> OnionSkinWhatsNewClick;
        public event EventHandler<RoutedEventArgs> OnionSkinAboutClick;
        #region PRIVATE MEMBERS
        /// <summary>
        /// Win32 index used with GetWindowLong/SetWindowLong to read and write the extended window
        /// style.
        /// </summary>
        private const int GWL_EXSTYLE = -20;
        /// <summary>
        /// Extended style bit that keeps a window from being activated when the user clicks it.
        /// </summary>
        private const int WS_EX_NOACTIVATE = 0x08000000;
        /// <summary>
        /// Only stored and returned through OCRPreviewEnabled. No method here reads it.
        /// </summary>
        private bool isOCRPreviewEnabled = true;
        /// <summary>
        /// Only stored and returned through IsStarted. No method here reads it.
        /// </summary>
        private bool isStarted = false;
        /// <summary>
        /// When true, SaveRectangle passes each edge of the capture rectangle through
        /// ScalingHelper.DPIValueConvertReverse before grabbing pixels. When false, it truncates
        /// the values to int as they are.
        /// </summary>
        private bool useScalingHelper = true;
        private bool _isFullscreen = false;
        /// <summary>
        /// Set when a close is requested and cleared by Show. SaveRectangle checks it so that a
        /// capture taken during closing does not bring the window back.
        /// </summary>
        private bool isClosing = false;
        /// <summary>
        /// The opacity last accepted by SetInkCanvasAndSliderOpacity, which compares new values
        /// against it.
        /// </summary>
        private double inkCanvasOpacity;
        /// <summary>
        /// Non-null while a location-change debounce is pending. It is cleared inside the timer's
        /// own Tick handler.
        /// </summary>
        private DispatcherTimer RedrawTimer;
        /// <summary>
        /// Pointer position inside the expander toggle at the moment of press. The move handlers
        /// subtract it so the banner does not jump to put its corner under the pointer.
        /// </summary>
        private Point moveVector = new Point(0, 0);
        #endregion //PRIVATE MEMBERS

        /// <summary>
        /// owner is optional. When CreateJumpList is true, a "new canvas" task is added to the
        /// application's taskbar jump list, but only if the list is empty.
        /// </summary>
        public OnionSkinWindow(Window owner = null, bool CreateJumpList = true)
        {
            InitializeComponent();
            // The extended-style change needs a window handle, which exists by the time Loaded
            // fires.
            Loaded += OnionSkinWindow_Loaded;
            // Runs in the constructor, before the window is shown. FindChild applies templates as
            // it walks, so the expander's templated toggle can be found this early.
            AddEventHandlersToFullscreenToggle();
            if (owner != null)
            {
                this.Owner = owner;
            }

            // Every move of the window goes through the debounce in
            // OnionSkinWindow_LocationChanged.
            LocationChanged += new EventHandler(OnionSkinWindow_LocationChanged);

            if (CreateJumpList)
            {
                // Returns the list already attached to the application, or null if none is
                // attached.
                JumpList jumpList = JumpList.GetJumpList(Application.Current);
                // add custom jump items
                if (jumpList == null)
                {
                    jumpList = new JumpList();
                    JumpList.SetJumpList(Application.Current, jumpList);
                }
                // The task is added only to an empty list, so constructing several windows does
                // not duplicate it.
                if (jumpList.JumpItems.Count < 1)
                {
                    JumpTask newCanvasJumpTask = new JumpTask();
                    // A null ApplicationPath makes the jump task launch the current process's
                    // executable.
                    newCanvasJumpTask.ApplicationPath = null;
                    newCanvasJumpTask.IconResourcePath = Assembly.GetExecutingAssembly().Location;
                    newCanvasJumpTask.Title = Resource.New_Canvas;
                    newCanvasJumpTask.Description = Resource.New_Canvas_Description;
                    jumpList.JumpItems.Add(newCanvasJumpTask);
                    // Apply commits the changed items to the shell.
                    jumpList.Apply();
                }
            }
        }

        //-----------------------------------------------------------------------------------------------
        #region [ PUBLIC MEMBERS ]
        public new void Hide()
        {
            // Declared with new, so this method runs only when called through an OnionSkinWindow
            // reference. A call through a Window variable goes straight to Window.Hide.
            base.Hide();
        }

        /// <summary>
        /// Also declared with new. It pins Top and Left to the work area's corner and sets Width to
        /// the work area's width, leaving Height as it is. It is also what the redraw timer calls,
        /// so a window dragged elsewhere is put back at the work area's top-left about 50 ms after
        /// it stops moving.
        /// </summary>
        public new void Show()
        {
            // full-screen onion skin
            this.Top = SystemParameters.WorkArea.Top;
            this.Left = SystemParameters.WorkArea.Left;
            this.Width = SystemParameters.WorkArea.Width;
            // clear the "is closing" flag
            this.isClosing = false;
            base.Show();

            if (this.OnionSkinShown != null)
            {
                // Raised with a null sender and null arguments, unlike the other events here,
                // which pass this or the button.
                this.OnionSkinShown.Invoke(null, null);
            }
        }

        public bool IsStarted { get { return isStarted; } set { isStarted=value; } }
        /// <summary>
        /// The setter only changes the flag. It does not expand the expander or show the banner;
        /// EngageFullscreen and DisengageFullscreen do both.
        /// </summary>
        public bool IsFullscreen { get { return _isFullscreen; } set { _isFullscreen = value; } }
        public bool OCRPreviewEnabled { get { return this.isOCRPreviewEnabled; } set { this.isOCRPreviewEnabled = value; } }
        public bool UseScalingHelper { get { return this.useScalingHelper; } set { this.useScalingHelper = value; } }
        /// <summary>
        /// The setter stores the value without moving the slider and without raising
        /// OnionSkinOpacityChanged.
        /// </summary>
        public double InkCanvasOpacity { get { return inkCanvasOpacity; } set { inkCanvasOpacity = value; } }

        public bool SetInkCanvasAndSliderOpacity(double value)
        {
            bool didValueChange = false;
            // The slider shows the value in force; moving it raises OnionSkinOpacityChanged.
            // Returns true only when the stored value actually changed.
            OnionSkinSlider.Value = value;
            // The slider is set before this check, so OnionSkinOpacityChanged handlers run while
            // inkCanvasOpacity still holds the old value. For example, with a stored value of 0.5,
            // passing 0.5 returns false, while passing 0.7 stores 0.7 and returns true.
            if (value != inkCanvasOpacity)
            {
                inkCanvasOpacity = value;
                didValueChange = true;
            }
            return didValueChange;
        }

        //-----------------------------------------------------------------------------------------------
        public string CreateScreenFileName()
        {
            // Reading the location can also write it: GetSaveLocationFromSettings stores the My
            // Pictures folder when no location is set.
            string saveLocation = GetSaveLocationFromSettings();
            DateTime now = DateTime.Now;
            // The name has the form yyyy-MM-dd HH.mm.ss.png, built from local time with the
            // invariant culture so digits and separators do not depend on the user's locale. The
            // quoted literals keep the dots and the space as written.
            string screenfilename = Path.Combine(saveLocation, now.ToString("yyyy'-'MM'-'dd' 'HH'.'mm'.'ss'.png'", CultureInfo.InvariantCulture));
            if (!File.Exists(screenfilename))
            {
                return screenfilename;
            }
            // A second capture within the same second gets a .fff millisecond part. This name is
            // not tested for existence, and SaveBitmapSource opens files with FileMode.Create,
            // which replaces an existing file.
            return Path.Combine(saveLocation, now.ToString("yyyy'-'MM'-'dd' 'HH'.'mm'.'ss'.'fff'.png'", CultureInfo.InvariantCulture));
        }
        #endregion [ PUBLIC MEMBERS ]

        //-----------------------------------------------------------------------------------------------
        #region [ LOADED ]
        // keep the window from taking the focus
        private void OnionSkinWindow_Loaded(object sender, RoutedEventArgs e)
        {
            var wih = new WindowInteropHelper(this);
            // Reads the current extended style and ORs in the no-activate bit, so every other
            // extended style bit is kept.
            var style = Native.GetWindowLong(wih.Handle, GWL_EXSTYLE);
            style = style | WS_EX_NOACTIVATE;
            Native.SetWindowLong(wih.Handle, GWL_EXSTYLE, style);
        }
        #endregion [ LOADED ]
        //-----------------------------------------------------------------------------------------------

        #region [ DRAG AND DROP ]
        private void DragMoveEvent(object sender, RoutedEventArgs e)
        {
            try
            {
                // DragMove throws InvalidOperationException when the left mouse button is not
                // down. Any exception here is logged and dropped.
                DragMove();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("DragMoveEvent in OnionSkinWindow caused a fatal exception.  It has been swallowed", ex);
            }
        }

        /// <summary>
        /// Debounces moves. The first move creates a 50 ms timer, and moves that arrive while
        /// RedrawTimer is non-null are ignored. Moves at 0, 10 and 20 ms therefore produce one tick
        /// at about 50 ms. The tick snaps the window back through Show and notifies the owner once.
        /// </summary>
        private void OnionSkinWindow_LocationChanged(object sender, EventArgs e)
        {
            if (RedrawTimer == null)
            {
                this.RedrawTimer = new DispatcherTimer();
                this.RedrawTimer.Tag = null;
                this.RedrawTimer.Interval = TimeSpan.FromMilliseconds(50);

                this.RedrawTimer.Tick += (sender2, e2) =>
                {
                    // The timer is stopped before Show repositions the window. Any LocationChanged
                    // raised during this tick finds RedrawTimer still set and is ignored, because
                    // the field is cleared only at the end.
                    TimerManager.StopTimer(this.RedrawTimer);
                    Show();
                    // let our outer window update, too
                    if (this.OnionSkinWindowLocationChanged != null)
                    {
                        // Passes the timer's own EventArgs, not the arguments of the original
                        // LocationChanged.
                        this.OnionSkinWindowLocationChanged(this, e2);
                    }
                    this.RedrawTimer = null;
                };

                TimerManager.StartTimerIfNotEnabled(this.RedrawTimer);
            }
        }
        #endregion [ DRAG AND DROP ]

        //-----------------------------------------------------------------------------------------------
        #region [ SHOW/HIDE WINDOW ]
        protected override void OnClosing(CancelEventArgs e)
        {
            if (this.OnionSkinClosing != null)
            {
                this.OnionSkinClosing(this, e);
            }
            if (e.Cancel == false)
            {

                // cancel the compeltion of closing now..."defer" it to later
                e.Cancel = true;
                // base.OnClosing raises the Closing event, and its subscribers receive e with
                // Cancel already set to true.
                base.OnClosing(e);
                // set the "is closing" flag
                isClosing = true;
                // only hide the window, for now
                // but let the app know we are done, anyway
                Hide();
                // The CancelEventArgs is passed on as plain EventArgs.
                if (this.OnionSkinClosed != null)
                {
                    this.OnionSkinClosed(this, e);
                }
            }
        }

        /// <summary>
        /// Runs when the window really closes. It sets the flag and raises OnionSkinClosed before
        /// base.OnClosed raises the Closed event.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            // set the "is closing" flag
            isClosing = true;
            // check for exit
            if (this.OnionSkinClosed != null)
            {
                this.OnionSkinClosed(this, e);
            }
            //after event has been fired (assuming anything attached)
            base.OnClosed(e);
        }
        #endregion [ SHOW/HIDE WINDOW ]
        //-----------------------------------------------------------------------------------------------
        // OnionSkinMinimize
        #region [ OnionSkinMinimize BUTTON ]
        private void OnionSkinMinimize_Click(object sender, RoutedEventArgs e)
        {
            // Only forwards the click with this window as sender. The window does not minimize
            // itself here.
            if (this.OnionSkinMinimizeClick != null)
            {
                this.OnionSkinMinimizeClick(this, e);
            }
        }
        #endregion [ OnionSkinMinimize BUTTON ]
        //-----------------------------------------------------------------------------------------------
        #region [ OnionSkinExit BUTTON ]
        private void OnionSkinExit_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnionSkinExitClick != null)
            {
                this.OnionSkinExitClick(this, e);
            }
        }
        #endregion [ OnionSkinExit BUTTON ]
        //-----------------------------------------------------------------------------------------------
        #region [ OnionSkinSave BUTTON ]
        /// <summary>
        /// Requests to save a full screenshot
        /// </summary>
        private void OnionSkinSave_Click(object sender, RoutedEventArgs e)
        {
            // When a subscriber exists, saving is left to it. Otherwise SaveScreen runs with its
            // defaults: work area capture, a generated file name, no clipboard copy, and a
            // background file write.
            if (this.OnionSkinSaveClick != null)
            {
                this.OnionSkinSaveClick(this, e);
                return;
            }
            SaveScreen();
        }
        #endregion [ OnionSkinSave BUTTON ]
        #region[ OnionSkinClear BUTTON ]
        private void OnionSkinClear_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnionSkinClearClick != null) { 
                this.OnionSkinClearClick(this, e);
            }
        }
        #endregion[ OnionSkinClear BUTTON ]
        
        /// <summary>
        /// Unlike OnionSkinSaveClick, this event passes the original button as sender rather than
        /// this window.
        /// </summary>
        private void OnionSkinSaveClear_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinNewNote, NewNoteCanvas);
            if (this.OnionNewCanvasClick != null) { 
                this.OnionNewCanvasClick(sender, e);
            }
        }
                
        /// <summary>
        /// Moves the cursor first, then goes through the same subscriber-or-SaveScreen choice as
        /// OnionSkinSave_Click.
        /// </summary>
        private void OnionSkinSaveProgress_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinSaveProgress, SaveCanvas);
            this.OnionSkinSave_Click(sender, e);
        }

        private void OnionSkinCrop_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinSaveCrop, CropCanvas);
         
            if (this.OnionSkinCropClick != null) { 
                this.OnionSkinCropClick(sender, e);
            }
        }
        //This method is used to set the mouse cursor in certain position in the screen;
        //so that when a mouse hover a toolbar button ,the control is in the center point of the button 
        //the position of canvas of button should be passed in
        #region [ SetCursorByButtonPosition  ]
        private void SetCursorByButtonPosition(Button button, Canvas buttonCanvas)
        {
            // If either argument is null, the cursor is left alone.
            if (button != null && buttonCanvas != null)
            {
                Point origin = new Point(0, 0);
                // Gives the canvas's top-left in onionSkinWindow's coordinates. Adding that
                // element's Left and Top then yields a desktop position in device-independent
                // units.
                Point point = buttonCanvas.TranslatePoint(origin, onionSkinWindow);
                Native.POINT cursorpoint;
                bool isSuccess = Native.GetCursorPos(out cursorpoint);
                if (isSuccess == true)
                {
                          // Multiplying by the system-wide scale factor puts the rectangle in the
                          // same units as the cursor position returned by GetCursorPos.
                          double DPIRatio = ScalingHelper.getInstance().SystemWideDPIScaleFactor;
                    int buttonleft = (int)((point.X + onionSkinWindow.Left) * DPIRatio);
                    int buttontop = (int)((point.Y + onionSkinWindow.Top) * DPIRatio);
                    // This overload reads the canvas's declared Width and Height. The DockPanel
                    // overload reads ActualWidth and ActualHeight instead.
                    int width = (int)(buttonCanvas.Width * DPIRatio);
                    int height = (int)(buttonCanvas.Height * DPIRatio);
                    int buttonbottom = buttontop + height;
                    int buttonright = buttonleft + width;
                    double currentpointX = cursorpoint.X;
                    double currentpointY = cursorpoint.Y;
                    // Edge points count as inside. A cursor anywhere off the rectangle returns
                    // without moving.
                    if (currentpointX > buttonright || currentpointX < buttonleft || currentpointY < buttontop || currentpointY > buttonbottom)
                    {
                        return;
                    }
                    
                    int ButtonCenterX = width / 2 + buttonleft;
                    int ButtonCenterY = height / 2 + buttontop;
                    int dValueX = (int)currentpointX - ButtonCenterX;
                    int dValueY = (int)currentpointY - ButtonCenterY;
                    Point updatePoint = new Point(buttonleft,buttontop);
                    // A cursor exactly on the center line counts as right or bottom and goes to
                    // the far edge.
                    if (dValueX >= 0)
                    {
                        updatePoint.X += width;
                        updatePoint.X -= 2;
                    }
                    else
                    {
                        updatePoint.X += 2;
                    }
                    if (dValueY >= 0)
                    {
                        updatePoint.Y += height;
                        updatePoint.Y -= 2;
                    }
                    else
                    {
                        updatePoint.Y += 2;
                    }

                    // Blocks the calling UI thread for 129 ms before the cursor is moved.
                    System.Threading.Thread.Sleep(129);

                    Native.SetCursorPosition((int)updatePoint.X, (int)updatePoint.Y);
                }
            }
        }

        /// <summary>
        /// Same corner-snapping steps as the Canvas overload, but the size comes from the panel's
        /// rendered ActualWidth and ActualHeight. UnhoverIcons uses it for the hover banner.
        /// </summary>
        private void SetCursorByButtonPosition(System.Windows.Controls.Primitives.ToggleButton button, System.Windows.Controls.DockPanel buttonCanvas)
        {
            if (button != null && buttonCanvas != null)
            {
                Point origin = new Point(0, 0);
                Point point = buttonCanvas.TranslatePoint(origin, onionSkinWindow);
                Native.POINT cursorpoint;
                bool isSuccess = Native.GetCursorPos(out cursorpoint);
                if (isSuccess == true)
                {
                    double DPIRatio = ScalingHelper.getInstance().SystemWideDPIScaleFactor;
                    int buttonleft = (int)((point.X + onionSkinWindow.Left) * DPIRatio);
                    int buttontop = (int)((point.Y + onionSkinWindow.Top) * DPIRatio);
                    int width = (int)(buttonCanvas.ActualWidth * DPIRatio);
                    int height = (int)(buttonCanvas.ActualHeight * DPIRatio);
                    int buttonbottom = buttontop + height;
                    int buttonright = buttonleft + width;
                    double currentpointX = cursorpoint.X;
                    double currentpointY = cursorpoint.Y;
                    if (currentpointX > buttonright || currentpointX < buttonleft || currentpointY < buttontop || currentpointY > buttonbottom)
                    {
                        return;
                    }

                    int ButtonCenterX = width / 2 + buttonleft;
                    int ButtonCenterY = height / 2 + buttontop;
                    int dValueX = (int)currentpointX - ButtonCenterX;
                    int dValueY = (int)currentpointY - ButtonCenterY;
                    Point updatePoint = new Point(buttonleft, buttontop);
                    if (dValueX >= 0)
                    {
                        updatePoint.X += width;
                        updatePoint.X -= 2;
                    }
                    else
                    {
                        updatePoint.X += 2;
                    }
                    if (dValueY >= 0)
                    {
                        updatePoint.Y += height;
                        updatePoint.Y -= 2;
                    }
                    else
                    {
                        updatePoint.Y += 2;
                    }

                    System.Threading.Thread.Sleep(129);

                    Native.SetCursorPosition((int)updatePoint.X, (int)updatePoint.Y);
                }
            }
        }

        /// <summary>
        /// In fullscreen the snap targets the expander toggle against the hover banner; otherwise
        /// it targets the Fullscreen button and its canvas. Either way, an open help menu is closed
        /// afterwards.
        /// </summary>
        public void UnhoverIcons() {
            if (_isFullscreen)
            {
                SetCursorByButtonPosition(GetExpanderControl(), GetHoverSensor());
            }
            else {
                SetCursorByButtonPosition(Fullscreen, FullscreenCanvas);
            }
            if ((HelpContextMenu != null) &&
              (HelpContextMenu.IsOpen == true))
            {
              HelpContextMenu.IsOpen = false;    
            }
        }
        #endregion [ SetCursorByButtonPosition  ]
        //-----------------------------------------------------------------------------------------------
        #region [ SAVE SCREEN ]
        private string SaveRectangle(string filename, bool CopyToClipboard, bool SaveInBackground, Rect rect)
        {
            // Disables the save button, hides this window so it is not in the picture, and grabs
            // the rectangle. It then shows the window again unless a close is in progress, and
            // copies and/or writes the image. It returns the file name used, or null after an
            // exception, and the finally block re-enables the button on both paths.
            BitmapSource bs = null;
            try
            {

                // disable save/copy button
                DisableSaveButton();

                Hide();
                // getScreen contains no await, so it runs to completion before returning a
                // finished task, and .Result does not wait on pending work here. The four
                // rectangle values are converted one by one according to useScalingHelper.
                bs = getScreen(useScalingHelper ? (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Width) : (int)rect.Width, useScalingHelper ? (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Height) : (int)rect.Height, useScalingHelper ? (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Left) : (int)rect.Left, useScalingHelper ? (int)ScalingHelper.getInstance().DPIValueConvertReverse(rect.Top) : (int)rect.Top).Result;

                // This is the class's own Show, so the window is also snapped back to the work
                // area and OnionSkinShown fires after each capture.
                if (!this.isClosing)
                {
                    // show (again)
                    Show();
                }
                // get the filename
                string screenfilename = (filename == null) ? this.CreateScreenFileName() : filename; 
                // In both branches the clipboard copy runs on this UI thread, because the
                // clipboard needs an STA thread. Only the file write goes to the thread pool.
                if (SaveInBackground == true)
                {
                    // copy to clipboard before saving the file
                    if (CopyToClipboard)
                    {
                        ClipboardFormatter.CopyBitmapSourceToClipboard(bs);
                    }
                    // The returned name can reach the caller before the file exists. The write can
                    // use bs from a pool thread because getScreen froze it.
                    ThreadPool.QueueUserWorkItem(_ => 
                    {
                        // save to file ...in a background thread pool thread
                        SaveBitmapSource(screenfilename, bs);
                    });
                }
                else
                {
                    // copy to clipboard before saving the file
                    if (CopyToClipboard)
                    {
                        ClipboardFormatter.CopyBitmapSourceToClipboard(bs);
                    }
                    // save to file 
                    SaveBitmapSource(screenfilename, bs);
                }

                // return the file name to the caller
                return screenfilename;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SaveScreen Exception", ex);
            }
            finally
            {
                // enable save/copy button
                EnableSaveButton();
            }
            // reached only after an exception
            return null;
        }
        public string SaveScreen(string filename = null, bool CopyToClipboard = false, bool SaveInBackground = true)
        {
            // get the size of the working area of the desktop
            Rect rect = SystemParameters.WorkArea;
            rect = new Rect(SystemParameters.WorkArea.Left, SystemParameters.WorkArea.Top, SystemParameters.WorkArea.Width, SystemParameters.WorkArea.Height);
            // Captures the work area, which leaves out the taskbar. The default arguments give a
            // generated name, no clipboard copy, and a background file write.
            return this.SaveRectangle(filename, CopyToClipboard, SaveInBackground, rect);
        }

        public string SaveFullScreen(string filename = null, bool CopyToClipboard = false, bool SaveInBackground = true)
        {
            // get the size of the primary screen
            return this.SaveRectangle(filename, CopyToClipboard, SaveInBackground, new Rect(0, 0, SystemParameters.PrimaryScreenWidth, SystemParameters.PrimaryScreenHeight));
        }
        public string SaveCropRectangle(Rect rect)
        {
            // The crop rectangle is used as given, with a generated file name and a clipboard
            // copy. Unlike the other two save methods, the file is written before this returns.
            return this.SaveRectangle(null, true, false, rect);//directy pass save sync and copy to clipboard
        }
        /// <summary>
        /// Encodes the bitmap as PNG. A null bitmap or a blank name writes nothing. Exceptions are
        /// logged and not rethrown, which matters when this runs on a thread-pool thread.
        /// </summary>
        private void SaveBitmapSource(string screenfilename, BitmapSource bs)
        {
            try
            {
                if ((bs != null) &&
                    !string.IsNullOrWhiteSpace(screenfilename))
                {
                    using (System.IO.FileStream filestream = new System.IO.FileStream(screenfilename, System.IO.FileMode.Create))
                    {
                        BitmapEncoder encoder = new PngBitmapEncoder();
                        encoder.Frames.Add(BitmapFrame.Create(bs));
                        encoder.Save(filestream);
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SaveBitmapSource Exception, ScreenFileName: " + screenfilename, ex);
            }
        }

        // method to return bitmap of screenshot
        private async Task<BitmapSource> getScreen(int width, int height, int screen_x = 0, int screen_y = 0)
        {
            System.Drawing.Bitmap screenBMP = null;
            System.Drawing.Graphics bmpGraphics = null;

            bool isDispose = true;
            try
            {
                // create new image holder and set it equal to the size of the current screen
                screenBMP = new System.Drawing.Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format32bppArgb);
                bmpGraphics = System.Drawing.Graphics.FromImage(screenBMP);

                //point where the screenshot starts (upper left corner)
                bmpGraphics.CopyFromScreen(screen_x, screen_y, 0, 0, screenBMP.Size);

                IntPtr hScreen = screenBMP.GetHbitmap();
                // Goes through a GDI HBITMAP to turn the System.Drawing bitmap into a WPF
                // BitmapSource.
                BitmapSource bmpSrc = Imaging.CreateBitmapSourceFromHBitmap(hScreen, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
                // Freezing makes the bitmap read-only and usable from threads other than the one
                // that created it, which the background save relies on.
                bmpSrc.Freeze();
                // GetHbitmap gives the caller a new GDI handle to own. It is released here once
                // the BitmapSource has been created.
                Native.DeleteObject(hScreen);
                return bmpSrc;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine(string.Format("onionSkinWindow getScreen Exception.  screenBMP is null? {0}; bmpGraphics is null? {1}; size: {2}", (screenBMP == null).ToString(), (bmpGraphics == null).ToString(), (screenBMP == null) ? string.Empty : screenBMP.Size.ToString()), ex);
            }
            // we no longer needo to keep this bitmap around
            // we no longer need the "graphics" objects, so clean them up
            finally
            {
                if (isDispose)
                {
                    if (bmpGraphics != null)
                    {
                        bmpGraphics.Dispose();
                        bmpGraphics = null;
                    }
                    if (screenBMP != null)
                    {
                        screenBMP.Dispose();
                        screenBMP = null;
                    }
                    // to kill the unmaanged, free that memory
                    System.GC.Collect(3);
                }
            }

            // Reached only when an exception was caught above.
            return null;
        }


        #endregion [ SAVE SCREEN ]
        //-----------------------------------------------------------------------------------------------
        #region [ SLIDER ]
        private void OnionSkinSlider_ValueChanged(object sender, RoutedPropertyChangedEventArgs<double> e)
        {
            if (this.OnionSkinOpacityChanged != null)
            {
                this.OnionSkinOpacityChanged(this, e.NewValue);
            }
        }
        #endregion [ SLIDER ]
        //-----------------------------------------------------------------------------------------------
        #region [ STATE CHANGED ]
        private void onionSkinWindow_StateChanged(object sender, EventArgs e)
        {
            switch (this.WindowState)
            {
                case System.Windows.WindowState.Normal:
                    break;
                case System.Windows.WindowState.Minimized:
                    break;
                case System.Windows.WindowState.Maximized:
                    break;
                default:
                    break;
            }

            // Every state change, whatever the new state, is forwarded together with the new
            // WindowState.
            if (this.OnionSkinWindowStateChanged != null)
            {
                this.OnionSkinWindowStateChanged(this, this.WindowState);
            }
        }

        #endregion [ STATE CHANGED ]
        //-----------------------------------------------------------------------------------------------

        private void OnionSkinAllNotes_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // The cursor is moved, and the owner is told to minimize, before the folder is
                // opened.
                SetCursorByButtonPosition(OnionSkinAllNotes, AllNotesCanvas);
                if (OnionSkinMinimizeOnAllNotesClick != null) { 
                    OnionSkinMinimizeOnAllNotesClick(sender, e);
                }
                string saveLocation = GetSaveLocationFromSettings();
                if (!string.IsNullOrWhiteSpace(saveLocation))
                {
                    // The save folder comes from settings, or from My Pictures if unset, and is
                    // passed directly to Process.Start. Any failure in this handler is logged.
                    Process.Start(saveLocation);
                }

            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Open directory Exception", ex);
            }
        }

        private void OnionSkinSaveLocation_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnionSkinSaveLocationClick != null)
            {
                this.OnionSkinSaveLocationClick(sender, e);
            }
        }

        //-----------------------------------------------------------------------------------------------
        #region [ SETTINGS ]
        public static string GetSaveLocationFromSettings()
        {
            string saveLocation = "";
            SettingsManager.Instance.TryGet<string>(SettingsKey.DefaultSaveLocation, out saveLocation);
            if (string.IsNullOrWhiteSpace(saveLocation))
            {
                saveLocation = Environment.GetFolderPath(System.Environment.SpecialFolder.MyPictures);
                SettingsManager.Instance.Set<string>(SettingsKey.DefaultSaveLocation, saveLocation, SettingsLocation.All);
            }
            return saveLocation;
        }

        public void SetSaveLocationToSettings(string newLocation)
        {
            // Stores newLocation unchanged. A blank value makes the next
            // GetSaveLocationFromSettings call fall back to My Pictures again.
            SettingsManager.Instance.Set<string>(SettingsKey.DefaultSaveLocation, newLocation, SettingsLocation.All);
        }

        private void OnionSkinCopyInk_Click(object sender, RoutedEventArgs e)
        {
            SetCursorByButtonPosition(OnionSkinCopyInk, CopyCanvas);
            // With no subscriber, the fallback captures the work area to the clipboard only. The
            // empty name passes the null check in SaveRectangle and is then skipped by
            // SaveBitmapSource, so no file is created.
            if (this.OnionSkinCopyInkClick != null)
            {
                this.OnionSkinCopyInkClick(this, e);
            }
            else
            {
                SaveScreen(String.Empty, true, true);
            }
        }
        private void OnionSkinOpenSettings_Click(object sender, RoutedEventArgs e) 
        {
            SetCursorByButtonPosition(OnionSkinOpenSettings, SettingsCanvas);
            if (this.OnionSkinSettingsClick != null)
            {
                this.OnionSkinSettingsClick(sender,e);
            }
        }
        #endregion [ SETTINGS ]
        //-----------------------------------------------------------------------------------------------

        private void onionSkinWindow_Activated(object sender, EventArgs e)
        {
            // The help menu headers are rebuilt on every activation, before the owner is notified.
            SetHelpMenuSettings();
            if (this.OnionSkinWindowActivated != null) { 
                this.OnionSkinWindowActivated(sender, e);
            }
        }
        /// <summary>
        /// Update the Help menu.
        /// </summary>
        private void SetHelpMenuSettings()
        {
            Version version = SettingsUtil.GetExecutingApplicationVersion();
            // The running application's version is inserted into the localized header format
            // string.
            string menuString = string.Format(Resource.NewFeatures_WhatsNewHeader2, version.ToString());
            WhatsNewOption.Header = menuString;
            FeatureTipsOption.Header = Resource.LaunchOnboarding;
        }


        private void OnionSkin_Deactivated(object sender, EventArgs e)
        {
            
        }
        #region Feedback Slide

        /// <summary>
        /// The owner is notified first, and then the feedback address is opened in any case. The
        /// using statement disposes only the Process object, not the program that was launched.
        /// </summary>
        private void Feedback_Click(object sender, RoutedEventArgs e)
        {
            string feedbackUrl = Resource.UserVoiceFeedbackURL;
            if (this.OnionSkinFeedbackClick != null)
            {
                this.OnionSkinFeedbackClick(sender, e);
            }
            try
            {
                using (Process feedbackProcess = new Process())
                {
                    ProcessStartInfo startInfo = new ProcessStartInfo();
                    startInfo.FileName = feedbackUrl;
                    startInfo.WindowStyle = ProcessWindowStyle.Maximized;
                    feedbackProcess.StartInfo = startInfo;
                    feedbackProcess.Start();
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Feedback_Click Exception", ex);
            }
        }

        private void Help_Click(object sender, RoutedEventArgs e)
        {
            //Try to display help contextMenu
            try
            {
                // If sender is not a Button, or the button has no ContextMenu, a
                // NullReferenceException follows. It is caught and logged, and no menu appears.
                Button onBtnHelp = sender as Button;
                System.Windows.Controls.ContextMenu helpContext = onBtnHelp.ContextMenu;
                helpContext.PlacementTarget = onBtnHelp;
                helpContext.Placement = System.Windows.Controls.Primitives.PlacementMode.Bottom;
                helpContext.HasDropShadow = true;
                // The 190 offset goes through the scaling helper before use. StaysOpen false makes
                // the menu close on a click outside it.
                helpContext.HorizontalOffset = ScalingHelper.getInstance().DPIValueConvertReverse(190);
                helpContext.StaysOpen = false;
                helpContext.IsOpen = true;
            }
            catch (Exception ex)
            { DesktopLogger.WriteLine("Failed to handle 'Help' icon click.", ex); }

        }

        private void WhatsNewOption_Click(object sender, RoutedEventArgs e)
        {
            // The options in the help menu only forward their clicks; the window itself takes no
            // action.
            if (this.OnionSkinWhatsNewClick != null)
            {
                this.OnionSkinWhatsNewClick(sender, e);
            }
        }

        private void FeatureTipsOption_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnionSkinFeaturesClick != null)
            {
                this.OnionSkinFeaturesClick(sender, e);
            }
        }

        private void AboutWriteitOption_Click(object sender, RoutedEventArgs e)
        {
            if (this.OnionSkinAboutClick != null)
            {
                this.OnionSkinAboutClick(sender, e);
            }
        }

        internal void DeferOnionSkinBar()
        {
            // Hidden keeps the bar's layout space reserved, unlike Collapsed.
            DaWholeThing.Visibility = Visibility.Hidden;
        }

        internal void ShowOnionSkinBar()
        {
            DaWholeThing.Visibility = Visibility.Visible;
        }

        internal void EngageFullscreen()
        {
            // Runs the fullscreen handler directly with null arguments, which it does not use.
            OnionSkinFullscreen_Click(null,null);
        }

        internal void DisengageFullscreen()
        {
            OnionSkinFullscreen_UNclick();
        }
        #endregion //Feedback Slide

        internal void EnableSaveButton()
        {
            // The checks skip the assignment when the named button is null or already in the
            // requested state. SaveRectangle calls this and DisableSaveButton as a pair around
            // each capture.
            if (null != OnionSkinSaveProgress &&
                false == OnionSkinSaveProgress.IsEnabled)
            {
                OnionSkinSaveProgress.IsEnabled = true;
            }
        }

        internal void DisableSaveButton()
        {
            if (null != OnionSkinSaveProgress &&
                OnionSkinSaveProgress.IsEnabled)
            {
                OnionSkinSaveProgress.IsEnabled = false;
            }
        }

        /// <summary>
        /// Subscribes to the Checked and Unchecked events of the ExpanderButton inside the
        /// expander's template. The banner lookup further down only logs when the banner is
        /// missing; no handlers are added to it here.
        /// </summary>
        private void AddEventHandlersToFullscreenToggle() {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.Checked += ExpanderButton_Checked;
                toggle.Unchecked += ExpanderButton_Unchecked;
            }
            else
            {
                DesktopLogger.WriteLine("Closer toggle Object is Null");
            }

            System.Windows.Controls.DockPanel hoverSensor = GetHoverSensor();
            if (hoverSensor != null)
            {
                return;
            }
            DesktopLogger.WriteLine("Closer toggle Object is Null");
        }



        /// <summary>
        /// Unchecking the toggle hides the banner, which also clears _isFullscreen through
        /// ControlHoverSensor, and then tells the owner.
        /// </summary>
        private void ExpanderButton_Unchecked(object sender, RoutedEventArgs e){
            ControlHoverSensor(false);
            SetExpanderButtonSetting();
            if (OnionNormalStateClick != null) {
                OnionNormalStateClick(sender, e);
            }
        }

        /// <summary>
        /// Checking the toggle marks the window fullscreen and shows the banner before telling the
        /// owner.
        /// </summary>
        private void ExpanderButton_Checked(object sender, RoutedEventArgs e){
            this._isFullscreen = true;
            ControlHoverSensor(true);
            SetExpanderButtonSetting();

            if (OnionFullscreenClick != null) {
                OnionFullscreenClick(sender, e);
            }
        }
        private void SetExpanderButtonSetting()
        {
        }

        /// <summary>
        /// _isFullscreen is set from show even when the banner cannot be found. Hidden keeps the
        /// banner's layout space reserved.
        /// </summary>
        public void ControlHoverSensor(bool show)
        {
            System.Windows.Controls.DockPanel DPTopBanner = GetHoverSensor();
            this._isFullscreen = show;
            if (DPTopBanner != null)
            {
                if (show)
                {
                    DPTopBanner.Visibility = Visibility.Visible;
                }
                else
                {
                    DPTopBanner.Visibility = Visibility.Hidden;
                }
            }
        }

        public System.Windows.Controls.Primitives.ToggleButton GetExpanderControl()
        {
            // Searches the expander's visual subtree by element name. The as cast gives null if an
            // element with that name is not a ToggleButton.
            var obj = FindChild(expander, "ExpanderButton");
            if (obj != null)
            {
                return obj as System.Windows.Controls.Primitives.ToggleButton;
            }
            return null;
        }

        public System.Windows.Controls.DockPanel GetHoverSensor()
        {
            var obj = FindChild(expander, "HoverBanner");
            if (obj != null)
            {
                return obj as System.Windows.Controls.DockPanel;
            }
            return null;
        }
        /// <summary>
        /// Not called within this file. Handlers are added again on every call, so one call per
        /// window is enough. A press on either the banner or the toggle starts a drag, and the
        /// matching release ends it.
        /// </summary>
        public void AddEventsToHoverSensor() {
            System.Windows.Controls.DockPanel sensor = GetHoverSensor();
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            this.IsManipulationEnabled = true;
            if (sensor != null)
            {
                //add move toggleButton event to banner  
                sensor.IsManipulationEnabled = true;

                sensor.MouseDown += toggleButton_MouseDown;
                sensor.MouseUp += toggleButton_MouseUp;
                sensor.StylusDown += toggleButton_StylusDown;
                sensor.StylusUp += toggleButton_StylusUp;

                sensor.TouchDown += toggleButton_TouchDown;
                sensor.TouchUp += toggleButton_TouchUp;
            }

            if (toggle != null) {
                toggle.IsManipulationEnabled = true;

                toggle.MouseDown += toggleButton_MouseDown;
                toggle.MouseUp += toggleButton_MouseUp;
                toggle.StylusDown += toggleButton_StylusDown;
                toggle.StylusUp += toggleButton_StylusUp;

                toggle.TouchDown += toggleButton_TouchDown;
                toggle.TouchUp += toggleButton_TouchUp;
            }
        }

        /// <summary>
        /// Release ends the drag by removing the move handler from the toggle. Removing a handler
        /// that was never added has no effect.
        /// </summary>
        private void toggleButton_TouchUp(object sender, TouchEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.TouchMove -= toggleButton_TouchMove;
            }
        }

        private void toggleButton_TouchDown(object sender, TouchEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                // The move handler is attached to the toggle even when the press landed on the
                // banner. The grab offset is also measured against the toggle.
                toggle.TouchMove += toggleButton_TouchMove;
                TouchPoint tp = e.GetTouchPoint(toggle);
                moveVector = new Point(tp.Position.X, tp.Position.Y);
            }
        }
        /// <summary>
        /// Converts the touch point to DaWholeThing coordinates and subtracts the grab offset.
        /// Example: with a press at (10,5) inside the toggle and the finger now at (200,40), the
        /// banner goes to (190,35).
        /// </summary>
        private void toggleButton_TouchMove(object sender, TouchEventArgs e)
        {
            TouchPoint tp = e.GetTouchPoint(DaWholeThing);
            Point newpoint;
            newpoint = new Point(tp.Position.X, tp.Position.Y);
            newpoint.Y = tp.Position.Y;
            //move vector
            newpoint = new Point(newpoint.X - moveVector.X, newpoint.Y - moveVector.Y);
            this.MoveToggleButton(newpoint);
        }

        private void toggleButton_StylusUp(object sender, StylusEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.StylusMove -= toggleButton_StylusMove;
            }
        }

        private void toggleButton_StylusDown(object sender, StylusDownEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.StylusMove += toggleButton_StylusMove;
                // Records where the stylus touched the toggle so the stylus move handler can
                // subtract it.
                moveVector = e.GetPosition(toggle);
            }
        }
        private void toggleButton_StylusMove(object sender, StylusEventArgs e)
        {
            // Same position arithmetic as the touch and mouse move handlers, using the stylus
            // position relative to DaWholeThing.
            Point newpoint = e.GetPosition(DaWholeThing);
            newpoint = new Point(newpoint.X - moveVector.X, newpoint.Y - moveVector.Y);
            this.MoveToggleButton(newpoint);
        }

        private void toggleButton_MouseUp(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.MouseMove -= toggleButton_MouseMove;
            }
        }

        private void toggleButton_MouseDown(object sender, MouseButtonEventArgs e)
        {
            System.Windows.Controls.Primitives.ToggleButton toggle = GetExpanderControl();
            if (toggle != null)
            {
                toggle.MouseMove += toggleButton_MouseMove;
                // Records where the mouse was pressed on the toggle, so the banner keeps that
                // offset under the pointer while it is dragged.
                moveVector = e.GetPosition(toggle);
            }
        }
        private void toggleButton_MouseMove(object sender, MouseEventArgs e)
        {
            Point newpoint = e.GetPosition(DaWholeThing);
            //move the vector
            newpoint = new Point(newpoint.X - moveVector.X, newpoint.Y - moveVector.Y);
            this.MoveToggleButton(newpoint);
        }
        /// <summary>
        /// Canvas.Left and Canvas.Top only affect layout when the banner's parent is a Canvas.
        /// </summary>
        private void MoveToggleButton(Point point)
        {
            System.Windows.Controls.DockPanel sensor = this.GetHoverSensor();
            Canvas.SetLeft(sensor, point.X);
            Canvas.SetTop(sensor, point.Y);
        }

        /// <summary>
        /// Find option tray button by using VisualTreeHelper, which can only find the button after it has been rendered.
        /// </summary>
        /// <param name="parent"></param>
        /// <param name="name"></param>
        /// <returns></returns>
        public static DependencyObject FindChild(DependencyObject parent, string name)
        {
            DependencyObject fe = null;
            try
            {
                if (null == parent || string.IsNullOrEmpty(name))
                {
                    return null;
                }

                if (parent is FrameworkElement && (parent as FrameworkElement).Name == name)
                {

                    return parent;
                }
                if (parent is FrameworkElement)
                {
                    (parent as FrameworkElement).ApplyTemplate();
                }
                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    DependencyObject visual = VisualTreeHelper.GetChild(parent, i);
                    fe = FindChild(visual, name);
                    if (fe != null)
                    {
                        break;
                    }
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Find Child: ", ex);
            }
            return fe;
        }

        /// <summary>
        /// Finds a child of a given item in the visual tree. 
        /// ***OPTIMIZED FOR TEMPLATE TRAVERSAL*** APPLIES THE TEMPLATE
        /// </summary>
        /// <typeparam name="T">The type of the queried item.</typeparam>
        /// <param name="parent">A direct parent of the queried item.</param>
        /// <returns>The first parent item that matches the submitted type parameter.
        /// If not matching item can be found, a null parent is being returned.</returns>
        public static T FindChild<T>(DependencyObject parent)
        where T : DependencyObject
        {
            DependencyObject ret = null;
            try
            {
                if (parent == null) return null;

                if (parent is T)
                    return parent as T;

                // NOTE *** Need to apply template if the Parent is a FrameworkElement ***
                if (parent is FrameworkElement)
                {
                    (parent as FrameworkElement).ApplyTemplate();
                }

                int childrenCount = VisualTreeHelper.GetChildrenCount(parent);
                for (int i = 0; i < childrenCount; i++)
                {
                    var child = VisualTreeHelper.GetChild(parent, i);
                    ret = FindChild<T>(child);
                    if (ret != null)
                        break;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Find Child, Template: ", ex);
            }
            return ret as T;
        }


        #region [ BUTTON - OnionSkinFullscreen ]
        /// <summary>
        /// Enlarges and expands the Menu bar to fill the width of the window.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void OnionSkinFullscreen_Click(object sender, RoutedEventArgs e)
        {
            expander.IsExpanded = true;
            this._isFullscreen = true;
            ControlHoverSensor(true);
        }

        /// <summary>
        /// Compresses the Menu Bar if the window was previously maximized.
        /// </summary>
        private void OnionSkinFullscreen_UNclick()
        {
            // The reverse of the fullscreen click: collapses the expander, clears the flag and
            // hides the banner.
            expander.IsExpanded = false;
            this._isFullscreen = false;
            ControlHoverSensor(false);
        }

        #endregion[ BUTTON - OnionSkinFullscreen ]

    }
}
