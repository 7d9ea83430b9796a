using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Threading;
using System.Timers;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Shapes;
using System.Windows.Threading;

using com.evritra.OCRPreviewControl;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.Update;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using Windows.UI.Input.Inking;

using Image = System.Windows.Controls.Image;
using Rectangle = System.Drawing.Rectangle;
using Size = System.Drawing.Size;
using Label = System.Windows.Controls.Label;
using Application = System.Windows.Application;
using MessageBox = System.Windows.MessageBox;
using NC = com.evritra.writeanywhere.Core.Native;
using Resource = com.evritra.utilities.Resources.Strings.Resource;
using System.Security;
using System.Collections.ObjectModel;

namespace com.evritra.writeanywhere.app
{
	/// <summary>
	/// MainWindow class, inherited from Window
	/// Interface: PageUpdateObserver Allow the view (the MainWindow) to get up\down nodes changed info
	/// </summary>
	public partial class MainWindow : Window, PageUpdateObserver
	{
		private string TAG = MethodInfo.GetCurrentMethod().DeclaringType.Name;

		private const int callbackRebuildTimeout = 51;
		private const int hideIndicatorTimeout = 11;
		private const int WH_MOUSE_LL = 14;
		private const int ts_touch_DEFAULT_delay_ms = 1500;
		private const int hoverSpan = 913;
		private const int penmenuSpan = 999;
		private const int SENDKEYINPUTTIMEDELAY = 29;
		private const string ActiveRectStringDefault = "THERE IS NO WAY THIS COULD BE THE RECT DIMENSIONS OF AN AUTOMATION ELEMENT";
		private int focuschangeTimeout = 400;

		// Instance WAInkCanvas. Will be initialized in MainWindow.InitialzeInk().
		private WAInkCanvas m_inkCanvas = null;

		/// <summary>
		/// Collection of ink canvases used for annotations and OnionSkins
		/// </summary>
		private WAInkCanvasGroup canvaslist;
		private bool firstRun;
		private bool firstRunTutorial;

        //	WAInkCanvas state information
        private bool _indicatorsVisible = false;

        /// <summary>
        /// Notifies AppUpdate via this event when a menu item is clicked
        /// </summary>
        public event OnApplicationUpdateMenuClick AppUpdateMenuClick;

        /// <summary>
        /// Show only a single indicator(in display area or duplicates) when it has keyboard focus 
        /// </summary>
        private bool ShowSingleFocusedIndicatorOnly = false;

        //OCR Preview edit bubble modes
        private bool showingBalloonTip = false;

        // system info
        private com.evritra.utilities.writeit.metrics.SystemInfo systeminfo;

        // Timer used to delay checking the target window for input forms
        private System.Windows.Threading.DispatcherTimer focuschangeTimer;
        // Timer used to delay raising the callback function to rebuild the writable indicators list
        private System.Windows.Threading.DispatcherTimer callbackRebuildTimer;
        // Timer used to delay hide indicator after callback function
        private System.Windows.Threading.DispatcherTimer hideIndicatorTimer;
        // Timer used to delay final text conversion from typed characters or mouse\touch actions
        private System.Windows.Threading.DispatcherTimer finalTextConvertTimer;

        //OCR Timeout based on pen/finger click
        private int mTextConvertTimeoutShortPen;
        private int mTextConvertTimeoutNormalPen;
        private int mTextConvertTimeoutShortFinger;
        private int mTextConvertTimeoutNormalFinger;

        //Active mode for touch
        private bool isActiveProcessMetro = false;
        private bool isActiveProcessChrome = false;

        // NOTE: this is a callback that is automatically triggered for hooked touch/mouse down events
        private WinEventHook.HookProc MouseHookProc = null;

        // Take actions upon mouse & touch input
        private ActionControlHelper MouseTouchHelper = null;

        // To get the status of touch action
        private TouchMode m_touchMode;

        private System.Windows.Threading.DispatcherTimer reshowUITimer;

        // Store time span interval
        TimeSpan ts_mouse;
        TimeSpan ts_touch;

        #region Animation

        // Storyboard.TargetProperty and storyboard.TargetName to work with Storyboard
        PropertyPath OpacityPropertyPath = null;

        DoubleAnimation opacityAnimation = null;

        // Storyboard class to control \ control Opacity instance
        Storyboard storyboard = null;
        #endregion


        #region PEN MENU CODE

        /// <summary>
        /// Menu separator class
        /// </summary>
        private ToolStripSeparator Menu_Separator;
        /// <summary>
        /// Menu item for Currently Enabled
        /// </summary>
        private ToolStripMenuItem Menu_Item_Enabled;
        /// <summary>
        /// Menu item to launch Settings
        /// </summary>
        private ToolStripMenuItem Menu_Item_Settings;
        /// <summary>
        /// Menu item to control autorun
        /// </summary>
        private ToolStripMenuItem Menu_Item_AutoRun;
        /// <summary>
        /// Menu item to control the pen tray toggle
        /// </summary>
        private ToolStripMenuItem Menu_Item_PenMenu;
        /// <summary>
        /// Menu item for sending feedback from the tray
        /// </summary>
        private ToolStripMenuItem Menu_Item_Feedback;
        /// <summary>
        /// Menu item to launch the About WRIT|it dialog
        /// </summary>
        private ToolStripMenuItem Menu_Item_About;
        /// <summary>
        /// Menu item to exit the product
        /// </summary>
        private ToolStripMenuItem Menu_Item_Exit;
        /// <summary>
        /// Menu item to launch AppUpdates
        /// </summary>
        private ToolStripMenuItem Menu_Item_AppUpdates;
        #endregion

        // variables for command processing group
        private DispatcherTimer mCommandProcessingDelayTimer;
        private InkGesturePacket mPendingCommandGesture;
        private CommandGestureDisambiguationMode mCommandGestureDisambiguationMode;

        // variables for stroke-based blank canvas state
        private StrokeHoldState mStrokeHoldState;
        private DispatcherTimer mIndicatorHideTimer;

        // Handle to MSFT window
        private nint m_hWnd;

        // Handle to foreground window
        private nint foregroundWindowPtr;
        
        #region Eventhook
        //Do an LocationChanged at beginning of eventhhook callback
        WinEventHook.WinEventDelegate winEventMoveDel;
        WinEventHook wineventMovehook;

        WinEventHook.WinEventDelegate winEventLocationDel;
        WinEventHook wineventLocationhook;

        WinEventHook.WinEventDelegate winEventScrollDel;
        WinEventHook wineventScrollHook;
        WinEventHook wineventContentScrollHook;

        //Handle for taskbar action
		WinEventHook.WinEventDelegate accessibilityDel;
		WinEventHook accessibilityHook;

        WinEventHook.WinEventDelegate winEventForegroundDel;
        WinEventHook wineventForegroundhook;
        #endregion

        // Variable to hold shutdown notification
        private Microsoft.Win32.SessionEndingEventHandler shutdownEventHandler;

        //variable to hold lock session notification
        private Microsoft.Win32.SessionSwitchEventHandler lockScreenEventHandler;

        //variable to hold suspend resume session notification
        private Microsoft.Win32.PowerModeChangedEventHandler suspendResumeEventHandler;
		        
        //variable to hold displaySettingsChangedEventHandler notification
        private EventHandler displaySettingsChangedEventHandler;

        bool mPenTipIsDown = false;                             // the current state of the pen tip (down vs. up)

        /// <summary>
        /// Indicates if system is getting shutdown
        /// </summary>
        private bool SystemShutdown = false;

        /// <summary>
        /// Variable to store auto recognized text with any additional track points not related
        /// to ink to be passed to text box when text mode enabled.
        /// </summary>
        private string textStr;

        /// <summary>
        /// Variable to store target window as class object( Active Window )
        /// This can only be used in getter for performance reasons, using setter
        /// will not store the target window in class variable. 
        /// </summary>
        /// <remarks>
        /// This variable should be used instead of TargetWindow.Current.*. That getter by default fetches
        /// information each time about target( active window ) which processes are time taking and hence  
        /// it is preferable to use local variable for a code block so that this getter is called only for
        /// the first time in that scope and further calls os same getter will fetch value directly from
        /// local variable.
        /// </remarks>
        private TargetWindow _targetWindow;

		AutomationFocusChangedEventHandler focusHandler = null;

        IReadOnlyList<InkRecognizer> m_inkRecognizerList;

        private MotionGestureDetector mCanvasGestureDetector;
        private MotionGestureDetector mGlobalGestureDetector;
        private bool DisabledInTray;
        public PenMenuWindow mPenMenuWindow;
        private CustomMessageBox mTutorialPrompt;
        private System.Windows.Interop.WindowInteropHelper wih_PenMenuWindow;
        private PasswordNotificationWindow mPasswordNotificationWindow;
        private SaveNotificationWindow mSaveNotificationWindow;
        private bool IgnorePenBarrelButton;
        private PageController m_pageController;
        private StrokeBuilder m_strokeBuilder;
        public OCRBubbleControl ocrBubble;
        public SettingsWindowMenu mSettingsWindow;
        public AboutWindow mAboutWindow;

        /// <summary>
        /// collection of Writeable indicators
        /// </summary>
        private List<WriteableIndicator> _writeableCanvasIndicators;

        private WriteableIndicator _lastActiveWriteableIndicator = null;
        private WriteableIndicatorCondition mWriteableIndicatorCondition;
        private AutomationElementWrapper activeWrappedElement;
        private DispatcherTimer penmenuTimer;
        private bool m_globalHoverEnabled;
        private Dictionary<string, object> _clipboardFormatDictionary;
        private List<string> _clipboardFormats;
        private nint _clipboardViewerNext;
        private bool isNeedToBuildEditBubble;
        private bool _isEditBubbleVisible;
        private EditBubble _editBubble;
        private CanvasStretcher _editBubbleStretcher;
        private bool _editBubbleIsCoveringWI;
        private WriteableIndicator.IndicatorState _currentState;
        private string _metricsPenType;
        private bool _textCommandIsGesture;
        private GestureType mCurrentGesture;
        private bool _oskCausedRedrawing;
        private bool _browserAddressBarHasFocus;
        private bool mInitialized;
        private bool m_isDrawing;
        private bool m_isDrawing_recognitionInProgress;
        private bool _textEndsWithQuote;
        private bool _freezeIndicatorOnSettingsMenu;
        private bool _optOutPasswordNotification;
        private bool _isMajorUpdate;
        private bool restoreSettingsWindow;
        private double restoreSettingsLeft;
        private double restoreSettingsTop;
        private ONIONSKINSTATE restoreOnionSkinState;
        private bool onboardingTipsDisabled;
        private bool showingAnnotationCanvasOnLock;
        private bool reEnableTextMode;
        private DispatcherTimer SystemEvents_DisplaySettingsTimer;
        private bool _editBubbleJustDestroyed;
        private NC.TaskbarPosition _currentTaskbarPosition;
        private bool isSessionLocked;
        private DispatcherTimer NodeRemoveTimer;
        private MessageBoxResult tutorialResponse;
        public OnionSkinWindow mOnionSkinWindow;
        private ToolStripMenuItem Menu_Item_OnionSkin;
        private System.Windows.Interop.WindowInteropHelper wih_OnionSkinWindow;
        private List<Node> mSavingInkList;
        private string mSavingPageTime;
        private bool isAnnotationEnabled;
        private CustomMessageBox saveConfirmationDialog;
        private List<Node> tempInkListStorage;
        private string tempSavingPageTime;
        private string mPageCreateTime;
        private List<Node> mErasedInkList;

        public bool enableOCRPreview = true;
        public bool enableStrokeAutoConversion = true;
        private String ocrPreviewOpenMode = "above";
        private int maxWordsViewedInPreview = 100;

        private bool   peneventlib_hover_inrange = true;
        private bool m_inkBatchMode = true;

        // Gestures are enabled by default in OnlyInkMode
        private bool mGesturesEnabled = true;

        bool isReadyToBuildLayout = true;

        private uint m_writingPointerId = uint.MaxValue;
        private nint hWndHiddenOwner = IntPtr.Zero;
        private nint hMonitorOn = IntPtr.Zero;
        private bool mSendText = true;
        private int _writableIndicatorIndex_AutomationElementBased = -1;
        private Rect lastForegroundWindowRect = default(Rect);
        private UIA.Rect lastFocusedElementRect = default(UIA.Rect);
        private List<UIA.Rect> automationElementRects = new List<UIA.Rect>();
        private RebuildAction _pendingRebuildAction = RebuildAction.IntitalState;
        private Rect _oskRect = new Rect(0, 0, 0, 0);
        private int _sendKeyInputTimeDelay = SENDKEYINPUTTIMEDELAY;
        private object SettingsLock = new object();
        private string passwordRect = "";
        private List<Node> _drawingNodeList = new List<Node>();
        private List<int> _doubleSinglesList = new List<int>();
        private bool saveOnionSkin = true;

        /// <summary>
        /// Startup runs in a fixed order: settings and touch injection, update handling, window
        /// creation and the ink library check, then opt-in, then all hooks, windows, tray and
        /// notifications. When startup stops early, mInitialized stays false and the window is
        /// closed, so no hooks, timers or tray icon get registered.
        /// </summary>
        public MainWindow()
        {
            // Don't allow quit app to start itself. This will lead to an infinite loop otherwise.
            if (Application.Current.Properties["quit"] != null)
                return;

            // Search for Pen and Touch devices and disable support for pen/stylus 
            // so that it works like mouse/touch.
            DisableWPFTabletSupport();

            InitWASettings.InitializeSystemMetrics();

            MouseTouchHelper = new ActionControlHelper(this);
            MouseTouchHelper.ActionFinished += MouseTouchHelper_ActionFinished;
            MouseTouchHelper.InitializeTouchInjection();

            App app = Application.Current as App;
            bool ls_Reset = false;
            bool didUpdate = false;
            // IsApplicationUpdated fills _isMajorUpdate and ls_Reset through ref. _isMajorUpdate
            // is read again further down to decide whether every onboarding tip is shown.
            if (app.IsApplicationUpdated(ref _isMajorUpdate, ref ls_Reset))
            {
                didUpdate = true;
                NotifyUserAboutUpdate(_isMajorUpdate);
                // User settings are reloaded only after the update notice is shown, so values
                // changed by the update are picked up before anything below reads them.
                SettingsManager.Instance.ForceReload(SettingsLocation.UserSet);
                if (ls_Reset)
                {
                    app.RefreshStartupShortcut();
                }
            }

            app.InvokeUpdatesActivities();

            // Any update state other than None is cleared first. The window then closes, unless
            // the download was cancelled, in which case startup carries on as normal.
            if (UpdateManager.Instance.State != com.evritra.utilities.Update.UpdateState.None)
            {
                UpdateManager.Instance.ResetState();
                if (!UpdateManager.Instance.CancelledDownload)
                {
                    mInitialized = false;
                    Close();
                    return;
                }
            }

            // InitializeComponent and Show must come before the hooks and the owner lookup below,
            // because those need a created window.
            InitializeComponent();
            this.LocationChanged += MainWindow_LocationChanged;
            Show();

            // The restart timer is created only once and ticks every 1000 ms. A null Tag means the
            // ink check passed; any other value stops the rest of startup from running.
            if (wpfStylusRestartTimer == null)
            {
                wpfStylusRestartTimer = new System.Windows.Threading.DispatcherTimer();
                wpfStylusRestartTimer.Tag = null;
                wpfStylusRestartTimer.Tick += wpfStylusRestartTimer_Tick;
                wpfStylusRestartTimer.Interval = new System.TimeSpan(0, 0, 0, 0, 1000);
                wpfStylusRestartTimer.Start();
            }
            // check for a failure to init ink library
            try
            {
                // This builds a throwaway two-point stroke just to see whether the Windows Runtime
                // inking library loads. The stroke itself is never used.
                Windows.UI.Input.Inking.InkStrokeBuilder inkStrokeBuilder = new Windows.UI.Input.Inking.InkStrokeBuilder();

                List<Windows.Foundation.Point> proximityPointList = new List<Windows.Foundation.Point>() 
                { 
                    new Windows.Foundation.Point(50.0, 50.0), new Windows.Foundation.Point(60.0, 60.0) 
                };
                Windows.UI.Input.Inking.InkStroke inkStroke;
                inkStroke = inkStrokeBuilder.CreateStroke(proximityPointList);
                inkStrokeBuilder = null;

            }
            catch (Exception ex)
            {
                mInitialized = false;
                // A non-null Tag does two things: it skips the whole opt-in and initialization
                // block below, and it gives the restart timer a value to work from.
                wpfStylusRestartTimer.Tag = 253; // short interval, so we don't wait 10s unnecessarily
                DesktopLogger.WriteLine("CreateStroke Exception - RESTART WRITEit NOW", ex);
            }

            if (IntPtr.Zero == hWndHiddenOwner)
            {
                // The hidden owner is fetched only while it is still zero. It may not exist yet at
                // this point, which is why it is passed again in later topmost calls.
                hWndHiddenOwner = NC.GetWindow(m_hWnd, NC.GetWindowCmd.GW_OWNER);
            }
            // the owner window may not have been defined yet, so pass this in again in SetTouch and SetGlobalHover
            NC.SetOwningWindowTopmost(m_hWnd, NC.HWND_NOTOPMOST, hWndHiddenOwner, 0, 0, 0, 0);


            // Initialization runs only when the ink check left Tag null and the user has opted in.
            // In every other case the else branch closes the window.
            if ((wpfStylusRestartTimer.Tag == null) &&
                UserOptIn(Application.Current.Properties["start"] as bool?)
               )
            {
                if (firstRun)
                {
                    // Related to MetricsManager
                    InvokeUserOptInForMetrics();
                }
                // setup mouse and touch injection once app is done initializting
                MouseHookProc = MouseHookCallback;  // this is a callback that is automatically triggered for hooked touch/mouse down events
                // This installs a global low-level mouse hook (WH_MOUSE_LL = 14). The delegate is
                // kept in the MouseHookProc field so it is not garbage-collected while the native
                // hook still calls it.
                _mouseHookID = WinEventHook.SetWindowsHookEx(WH_MOUSE_LL, MouseHookProc, IntPtr.Zero, 0);

                // Parameter to check the application startup mode
                bool? startmode = Application.Current.Properties["autorun"] as bool?;

                // If no startmode received, that means this executable is opened directly so start progress indicator
                if (startmode == null || !startmode.Value)
                {
                    // The progress indicator is shown only when the app is not started by autorun,
                    // meaning the "autorun" property is null or false. It is stopped again once
                    // startup finishes.
                    ProgressIndicator.Start();
                }

                // Timers, ink, canvas and canvas hider are set up before the pen menu, tray and
                // onion skin, since those use the canvas.
                InitializeTimer();
                InitializeInk();
                SetupCanvas();
                InitializeCanvasHider();

                // Create a new pen menu window
                CreateNewPenMenuWindow();
                // Create New Tutorial Widget Window
                CreateNewTutorialPromptWindow();


                // Related to Share App
                InitializeToastNotification();

                InitializeTrayIcon();


                // The first argument is true only when started by autorun.
                OnionSkin_Start((startmode != null && startmode.Value), true);

                // The handle returned here is the next viewer in the clipboard chain, and it has
                // to be kept so the chain can be passed on and restored later.
                _clipboardViewerNext = NC.SetClipboardViewer(m_hWnd);
                _clipboardFormatDictionary = new Dictionary<string, object>();
                _clipboardFormats = new List<string>();

                _currentTaskbarPosition = new NC.Taskbar().Position;

                CreateNewSettingsWindow(false);
                CreateNewPasswordWarningNotificationWindow();
                CreateSaveLocationNotificationWindow();

                String currentProcessFileName = NC.GetActiveProcessFileName();

                Metrics.DeviceMode currentDeviceMode = Metrics.GetCurrentDeviceMode();
                LogMetrics_AppStatus(Metrics.AppStatusState.Start);
                WRITEitMetricsManager.Instance.LogCanvasAction(Metrics.ObjectName.MainWindow,
                                                               currentDeviceMode,
                                                          Metrics.CanvasActionType.FocusChanged,
                                                          ExecutableFileName: currentProcessFileName);

                // Check if WRITEit is to be put in control at startup
                bool write2TextMode = false;
                // An explicit "textinput" start property takes priority. The saved EnableWriteIt
                // setting is used only when that property is absent.
                bool? txInBool = Application.Current.Properties["textinput"] as bool?;
                if (txInBool != null)
                    write2TextMode = (bool)txInBool;
                else
                    write2TextMode = WASettings.getInstance().EnableWriteIt;

                // setup WRITEit initial state in OnlyInkMode
                EnableWRITEit(write2TextMode);

                // in annotation mode we need to disable OSK to allow the canvas to get focus
                if (!DisabledInTray)
                {
                    // The on-screen keyboard is closed only when the app is not disabled from the
                    // tray, so that the canvas can take focus.
                    NC.CloseOSK();
                    OSKHandler.getInstance().DisableOSKIfRunning();
                }


                SetFromSettings_saveOnionSkin();
                RaiseScreenReaderWarningIfNecessary();

                // mInitialized becomes true only here, after every part of startup above has
                // finished.
                ProgressIndicator.Stop();
                mInitialized = true;
                #region Event Registry
                if (isAnnotationEnabled)
                {

                    // All tips are shown on the first run or after a major update. Any other
                    // update shows only the latest tips. A normal start shows none.
                    if (firstRun || _isMajorUpdate)
                    {
                        LaunchOnBoarding();

                        // always reshow the blank canvas message
                        m_inkCanvas.ShowBlankCanvasMessage();
                    }
                    else if (didUpdate)
                    {
                        LaunchOnBoarding(showAllTips: false);
                    }

                }

                InitializeGestureRecognizer();

                // Do the hookup for the WinEventProcs
                InitializeWinEventHandlers();

                ShowTrayIcon();

                SubscribeToFocusChange();

                // The focus-change timer is restarted once the focus subscription is in place, so
                // the first check of the target window happens after startup.
                TimerManager.RefreshTimer(focuschangeTimer);

                // with Global Hover and Gestures, our Window is no longer ACTIVE
                // we just do the redundant set the MAIN windows a !NOTOPMOST because the 4.X Code checks for it
                NC.SetOwningWindowTopmost(m_hWnd,
                    (isAnnotationEnabled ? NC.HWND_NOTOPMOST : NC.HWND_TOPMOST),
                    hWndHiddenOwner, 0, 0, 0, 0);

                // News notifications are registered and run on every start except the first run.
                if (!firstRun)
                {
                    NewsUpdateNotification.Instance.OnShowNotification += Notification_OnShowNotification;
                    NewsUpdateNotification.Instance.Run();
                }
                #endregion Event Registry
            }
            else
            {
                // User has not opted in so just quit
                mInitialized = false;
                Close();
            }
        }

        /// <summary>
        /// Fullscreen is checked before annotation, and annotation before minimized, so only the
        /// first state that matches is recorded. If there is no onion skin window, the state stays
        /// Closed.
        /// </summary>
        private void SetStartRestorOnionSkinState()
        {
            ONIONSKINSTATE state = ONIONSKINSTATE.Closed;
            if (mOnionSkinWindow != null)
            {
                if (mOnionSkinWindow.IsFullscreen)
                {
                    state = ONIONSKINSTATE.Fullscreen;
                }
                else if (IsAnnotationEnabled)
                {
                    state = ONIONSKINSTATE.Normal;
                }
                else if (WindowState.Minimized == mOnionSkinWindow.WindowState)
                {
                    state = ONIONSKINSTATE.Minimized;
                }
            }
            restoreOnionSkinState = state;
        }

        /// <summary>
        /// The isMajorUpdate parameter is not read here. The dialog always reports the version of
        /// the assembly that is running.
        /// </summary>
        private void NotifyUserAboutUpdate(bool isMajorUpdate)
        {
            Version executingAppVersion = SettingsUtil.GetExecutingApplicationVersion();
            String notificationMessage = String.Format(Resource.Update_SuccessOnRestartMessage, executingAppVersion.ToString());
            AppUpdateDetails ls_showTips = new AppUpdateDetails(updateAvailable: false);
            ls_showTips.ShowDialog(messageToUser: notificationMessage);
            ResetUpdateInfo();
        }

        /// <summary>
        /// Clears a new update available 
        /// </summary>
        private void ResetUpdateInfo()
        {
            SettingsManager.Instance.Set<bool>(Settings.Enumerations.SettingsKey.IsApplicationUpdated, false, SettingsLocation.FeatureSet);
            SettingsManager.Instance.Set<String>(Settings.Enumerations.SettingsKey.AppUpdated_Version, String.Empty, SettingsLocation.FeatureSet);
        }

        public void LaunchUpdateDetails()
        {
            string messageToUser = Resource.NewFeatures_Message;
            AppUpdateDetails ls_showTips = new AppUpdateDetails(updateAvailable: true);
            ls_showTips.OnboardingButtonClick += appUpdateDetailsViewer_OnboardingButtonClick;
            ls_showTips.ShowDialog(messageToUser);
        }

        private void appUpdateDetailsViewer_OnboardingButtonClick(object sender, RoutedEventArgs e)
        {
            LaunchOnBoarding(showAllTips: false);
        }

        // before calling this method, ensure you abort any scheduled update activity to avoid
        // crash. Use case cancelled upgrade.
        private void LaunchOnBoarding(bool showAllTips = true)
        {

            TimerManager.StopTimer(wpfStylusRestartTimer);
            TimerManager.StopTimer(focuschangeTimer);


            if (showAllTips)
            {
                EngageOnboardingSequence(OnBoardingManager.LaunchAllTips);
            }
            else
            {
                EngageOnboardingSequence(OnBoardingManager.LaunchLatestTips);
            }

            TimerManager.StartTimerIfNotEnabled(wpfStylusRestartTimer);
        }

        /// <summary>
        /// The onion skin state, the pen menu position and the canvas background are saved, changed
        /// for the tips, and put back afterwards. Nothing happens unless both the canvas and the
        /// onion skin window exist.
        /// </summary>
        private void EngageOnboardingSequence(Action<Window> launchMethod)
        {
            if ((m_inkCanvas != null) && (mOnionSkinWindow != null))
            {
                OnBoardingManager.Begin();
                try
                {
                    SetStartRestorOnionSkinState();
                    m_inkCanvas.HideBlankCanvasMessage();

                    if (ONIONSKINSTATE.Minimized == restoreOnionSkinState)
                    {
                        mOnionSkinWindow.WindowState = WindowState.Normal;
                        mOnionSkinWindow.Show();
                        mOnionSkinWindow.Topmost = true;
                    }
                    else if (ONIONSKINSTATE.Fullscreen == restoreOnionSkinState)
                    {
                        mOnionSkinWindow.DisengageFullscreen();
                        HideCanvasInk();
                    }
                    else
                    {
                        HideCanvasInk();
                    }

                    // This clears the topmost flag set in the minimized branch so the onboarding
                    // windows appear above the onion skin.
                    mOnionSkinWindow.Topmost = false;

                    if (mSettingsWindow != null)
                    {
                        mSettingsWindow.DisableOnboardingButton();
                        onboardingTipsDisabled = true;
                    }

                    UIA.Point penMenuWindowOriginalPosition = new UIA.Point(0, 0);
                    if(mPenMenuWindow != null)
                    {
                        penMenuWindowOriginalPosition = new UIA.Point(mPenMenuWindow.Left, mPenMenuWindow.Top);
                        SetPenuMenuStartPositionPoint();
                    }

                    var CanvasOrigBgColor = m_inkCanvas.Background;
                    // The canvas is greyed (#FF7F7F7F) only while launchMethod runs. Its original
                    // brush is put back right after.
                    m_inkCanvas.Background = (Brush)new System.Windows.Media.BrushConverter().ConvertFromString("#FF7F7F7F");
                    if(launchMethod != null)
                    {
                        launchMethod(this);
                    }
                    m_inkCanvas.Background = CanvasOrigBgColor;

                    if (mPenMenuWindow != null)
                    {
                        mPenMenuWindow.Left = penMenuWindowOriginalPosition.X;
                        mPenMenuWindow.Top = penMenuWindowOriginalPosition.Y;
                    }


                    if (mOnionSkinWindow != null)
                    {
                        if (ONIONSKINSTATE.Minimized == restoreOnionSkinState)
                            mOnionSkinWindow.WindowState = WindowState.Minimized;
                        else
                        {
                            ShowCanvasInk();
                            mOnionSkinWindow.Topmost = true;
                        }
                    }
                }
                catch { }
                finally
                {
                    OnBoardingManager.End();
                    if (mSettingsWindow != null)
                    {
                        mSettingsWindow.EnableOnboardingButton();
                        onboardingTipsDisabled = false;
                    }

                    // The onion skin is restored only when onboarding was not force-closed.
                    if (!OnBoardingManager.ForceClosed)
                    {
                        RestoreOnionSkin();
                    }
                }
            }
        }


        /// <summary>
        /// Fired when a notification to the user is required.
        /// </summary>
        /// <param name="header">A message string used to render a header above the supplied messages.</param>
        /// <param name="customMessages">
        /// A list of messages containing the primary messaga and each related reference item along with the referene URL where applicable.
        /// </param>
        /// <returns>Returns a MessageBoxResult enum value indicating the user response to the dialog.</returns>
        private MessageBoxResult Notification_OnShowNotification(string header, List<CustomMessageBase> customMessages)
        {
            return Display(header, customMessages);
        }

        private MessageBoxResult Display(string header, List<CustomMessageBase> customMessages)
        {
            MessageBoxResult result = MessageBoxResult.No;

            // Nothing is shown for a null or empty message list, and the result is then No.
            if (customMessages != null && customMessages.Count > 0)
            {
                CustomMessageBox ls_notifyMeDialog = null;
                // When the lapsed reminder count equals 1, the second button text is empty, so no
                // "remind later" choice is offered.
                if (NewsUpdateNotification.Instance.GetRemainingReminderAttempts() == 1)
                {
                    ls_notifyMeDialog = new CustomMessageBox(mOnionSkinWindow, header, customMessages,
                        Resource.Notification_OK, String.Empty, false, false);
                }
                else
                {
                    ls_notifyMeDialog = new CustomMessageBox(mOnionSkinWindow, header, customMessages,
                        Resource.Notification_OK, Resource.Notification_RemindLater, false, false);
                }
                ls_notifyMeDialog.OnHyperlinkClick += CustomMessageBox_OnHyperlinkClick;
                result = ls_notifyMeDialog.ShowMessage(true);
            }

            return result;
        }


        private void CustomMessageBox_OnHyperlinkClick()
        {
            MinimizeOnionSkin();
        }

        /// <summary>
        /// Initialize Share management functionalities.
        /// </summary>
        private void InitializeToastNotification()
        {
            ToastMaster.Instance.OnNotificationMessageClick += OnNotficationMessageClick;
            ToastMaster.Instance.OnNotificationUserDismissal += OnNotificationUserDismissal;
            // The tray's own balloon is not used: the download-progress tip is a notice, and its
            // closing lets the next hover show it again.
            ToastMaster.Instance.OnNotificationClosed += TrayIcon_BalloonTipClosed;
        }

        public bool OnNotificationUserDismissal()
        {
            MessageBoxResult result = MessageBoxResult.No;
            // The dialog is shown synchronously on the UI thread, so result is already set when it
            // is tested below. The method returns true only for Yes.
            Application.Current.Dispatcher.Invoke(  () =>
                                {
                                    CustomMessageBox ls_popupWindow = new CustomMessageBox(this,
                                                                                           Resource.WRITEit,
                                                                                           Resource.ToastDisableMessage1,
                                                                                           Resource.Yes,
                                                                                           Resource.No,false,true);
                                    result = ls_popupWindow.ShowMessage(true);
                                },
                                DispatcherPriority.Normal);

            if (result == MessageBoxResult.Yes)
            {
                return true;
            }
            return false;
        }

        public void OnNotficationMessageClick(string sourceMessage, string referenceLink)
        {
            bool navigateToLink = false;
            if (!String.IsNullOrEmpty(referenceLink))
            {
                Uri testURL;
                // A link is opened only if it parses as a URI and a connectivity check passes
                // within 2000 ms. Otherwise the text is opened only if it is an existing folder.
                if (Uri.TryCreate(referenceLink, UriKind.RelativeOrAbsolute, out testURL) && ConnectionUtility.CheckURLConnectivity(testURL, 2000))
                {
                    navigateToLink = true;
                    Process.Start(testURL.ToString());
                }
                else
                {
                    string stringURL = referenceLink;
                    if (Directory.Exists(stringURL))//for folder
                    {
                        navigateToLink = true;
                        Process.Start(stringURL);
                    }
                }
            }

            //do not process scenario 2 or 3
            if (navigateToLink == true)
            {
                Application.Current.Dispatcher.Invoke(() =>
                {
                    if (isOnionSkinEnabled())
                    {
                        DesktopLogger.WriteLine("OnNotficationMessageClick - OnionSkin end");
                        OnionSkin_End();
                        DesktopLogger.WriteLine("OnNotficationMessageClick - OnionSkin end complete");
                    }
                    else
                        DesktopLogger.WriteLine("OnNotficationMessageClick - OnionSkin not enabled");
                }, DispatcherPriority.Normal);
            }
        }


        /// <summary>
        /// Initialize Tutorial Prompt
        /// </summary>
        private void CreateNewTutorialPromptWindow()
        {
#region Create New Tutorial Prompt Window
            // The response is reset to None before the prompt is built, so a previous answer is
            // never read back.
            tutorialResponse = MessageBoxResult.None;     // init the response container
            mTutorialPrompt = new CustomMessageBox(Window.GetWindow(this),
                                                        Resource.TutorialLaunch,
                                                        Resource.TutorialLaunchMessage,
                                                        Resource.TutorialPromptOK,
                                                        Resource.TutorialPromptCancel,
                                                        false,
                                                        true);
            mTutorialPrompt.SetTutorialPresentationMode();
#endregion
        }


        /// <summary>
        /// Display Warning message if screen reader is running in the background
        /// </summary>
        private async void RaiseScreenReaderWarningIfNecessary()
        {
            string strMessageInfo, strMessageCaption;
            if (com.evritra.utilities.Utility.ProcessQuery.IsScreenReaderRunning())
            {
                strMessageInfo = Resource.ScreenReaderMessageInfo;
                strMessageCaption = Resource.ScreenReaderMessageCaption;
                MessageBox.Show(strMessageInfo,
                    strMessageCaption + "                                                           " + strMessageInfo,
                    MessageBoxButton.OK, MessageBoxImage.Information, MessageBoxResult.OK, System.Windows.MessageBoxOptions.None);
            }
        }

        /// <summary>
        /// Display Warning message if the installed physical memory is low
        /// </summary>
        private void RaiseLowMemoryWarningIfNecessary()
        {
            long installedMemoryKb = 0;
            NC.GetPhysicallyInstalledSystemMemory(out installedMemoryKb);
            // The warning is shown only when the memory query returned a positive size in KB that
            // is below the threshold. A result of 0 shows no warning.
            if (installedMemoryKb > 0 && installedMemoryKb < 2097252)
            {
                ShowTrayIconBalloonTip(4217, Constants.Application.Name, "LowMemoryMessage", Resource.LowMemoryMessage, ToolTipIcon.Warning, null);
            }
        }
    }
}
