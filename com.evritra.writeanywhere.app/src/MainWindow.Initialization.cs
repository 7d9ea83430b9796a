/*
 * Sets up the main window's runtime parts: settings loading, the tray menu, dispatcher timers,
 * Windows event hooks, and the ink pipeline that turns pen strokes into text or command gestures.
 * Window_Loaded sets m_hWnd, and InitializeWinEventHandlers passes that handle to the power
 * notification, so it must run after a handle exists. InitializeInk wires StrokeBuilder output
 * into a PageController. Each recognized command then either runs at once or waits on
 * mCommandProcessingDelayTimer, which InitializeTimer creates, so the timers must exist before the
 * first gesture arrives. SetInkAndOCRLanguage pushes pen colour, thickness and language into the
 * shared recognition Settings singleton, and it runs again on every settings reload.
 */
using com.evritra.OCRPreviewControl;
using com.evritra.penmenu;
using com.evritra.rallazo.pil;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.recognition_engine;
using com.evritra.utilities;
using com.evritra.utilities.Hunspell;
using com.evritra.utilities.Resources.Strings;
using com.evritra.utilities.writeit.metrics;
using com.evritra.writeanywhere.app;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.dravavel;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using Evritra.CertificateValidation;
using Microsoft.Win32;
using Microsoft.Win32.SafeHandles;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.IO.Compression;
using System.Linq;
using System.Net.Security;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Security.Cryptography.X509Certificates;
using System.Security.Principal;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Shell;
using System.Windows.Threading;
using Timer = System.Threading.Timer;
using DrawingColor = System.Drawing.Color;
using DrawingPoint = System.Drawing.Point;
using Window = System.Windows.Window;
using Application = System.Windows.Application;
using Point = System.Windows.Point;
using Cursors = System.Windows.Input.Cursors;
using UserControl = System.Windows.Controls.UserControl;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using Windows.Foundation;
using Windows.UI.Input.Inking;
using System.Windows.Automation.Provider;
using System.Windows.Documents;
using System.IO.Pipes;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, PageUpdateObserver
    {
        private void InvokeUserOptInForMetrics()
        {
            MetricOptInWindow optInWindow = new MetricOptInWindow();
            // Making the main window the owner ties the dialog to it, so the prompt appears over
            // the app rather than as an independent top-level window.
            optInWindow.Owner = Window.GetWindow(this);
            MessageBoxResult result = optInWindow.Display();

            // Only an explicit Yes turns metrics on; No, a closed dialog or any other result falls
            // through to the opt-out path below.
            if (result == MessageBoxResult.Yes)
            {
                WRITEitMetricsManager.Instance.EnableMetrics(true);
                return;
            }

            // The opt-out call is made before metrics are disabled, so it still runs while the
            // manager is in its previous state.
            SendOptOutMetric();
            WRITEitMetricsManager.Instance.DisableMetrics(true);
        }

        private void SendOptOutMetric()
        {
        }

        private void InitializeWinEventHandlers()
        {
            // Each handler is stored in a field before being attached, so the same delegate
            // instance can be detached from the static SystemEvents later; a fresh method-group
            // conversion would not match for removal.
            shutdownEventHandler = SystemEvents_SessionEnding;
            SystemEvents.SessionEnding += shutdownEventHandler;
            lockScreenEventHandler = SystemEvents_SessionSwitch;
            SystemEvents.SessionSwitch += lockScreenEventHandler;
            suspendResumeEventHandler = SystemEvents_SuspendResume;
            SystemEvents.PowerModeChanged += suspendResumeEventHandler;
            displaySettingsChangedEventHandler = SystemEvents_DisplaySettingsChanged;
            SystemEvents.DisplaySettingsChanged += displaySettingsChangedEventHandler;
            // This uses m_hWnd, so a zero handle here means the call came before Window_Loaded
            // assigned it; the returned handle is kept in hMonitorOn.
            hMonitorOn = Native.RegisterPowerSettingNotification(m_hWnd, ref GUID_MONITOR_POWER_ON, 0);
            // Hook delegates are held in fields for the window's lifetime, which keeps them
            // referenced while the native hooks can still call back into them.
            winEventMoveDel = WinEventMoveCallback;
            wineventMovehook = new WinEventHook(winEventMoveDel, WinEventHook.EVENT_SYSTEM_MOVESIZEEND);
            winEventLocationDel = WinEventLocationCallback;
            wineventLocationhook = new WinEventHook(winEventLocationDel, WinEventHook.EVENT_OBJECT_LOCATIONCHANGE);
            winEventScrollDel = WinEventScrollCallback;
            wineventScrollHook = new WinEventHook(winEventScrollDel, WinEventHook.EVENT_SYSTEM_SCROLLINGEND);
            // The same scroll delegate serves both the scrolling-end and the content-scrolled
            // events, so WinEventScrollCallback handles both kinds.
            wineventContentScrollHook = new WinEventHook(winEventScrollDel, WinEventHook.EVENT_OBJECT_CONTENTSCROLLED);
            winEventForegroundDel = WinEventForegroundCallback;
            wineventForegroundhook = new WinEventHook(winEventForegroundDel, WinEventHook.EVENT_SYSTEM_FOREGROUND);
            accessibilityDel = accessibilityRequestCallback;
            accessibilityHook = new WinEventHook(accessibilityDel, WinEventHook.EVENT_SYSTEM_ALERT);

        }

        private void InitializeTrayIcon()
        {
            System.Windows.Forms.ContextMenuStrip contextMenuStrip = new System.Windows.Forms.ContextMenuStrip();

            contextMenuStrip.AutoClose = true;

            // Convert.ToSingle returns 0 for a missing resource, which the clamp below lifts to
            // 10. The size always ends in the range 10 to 18: NaN becomes 12, 8 becomes 10 and 24
            // becomes 18.
            float trayFontSize = Convert.ToSingle(Application.Current.Resources["TrayFontSize"]);
            if (float.IsNaN(trayFontSize))
            {
                trayFontSize = 12.0f;
            }
            if (trayFontSize < 10.0f)
            {
                trayFontSize = 10.0f;
            }
            if (trayFontSize > 18.0f)
            {
                trayFontSize = 18.0f;
            }
            
            contextMenuStrip.Font = new Font(Resource.ResFontFamily, trayFontSize);

            Menu_Item_Enabled = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_Enabled.Text = Resource.Menu_Enable;
            // The checkmarks reflect settings at build time only; later changes must update these
            // items directly.
            Menu_Item_Enabled.Checked = WASettings.getInstance().EnableWriteIt;
            Menu_Item_Enabled.Click += Menu_Item_Enabled_Click;
            contextMenuStrip.Items.Add(Menu_Item_Enabled);

            Menu_Separator = new System.Windows.Forms.ToolStripSeparator();
            contextMenuStrip.Items.Add(Menu_Separator);

            Menu_Item_Settings = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_Settings.Text = Resource.Menu_Settings;
            Menu_Item_Settings.Click += Menu_Settings_Click;
            contextMenuStrip.Items.Add(Menu_Item_Settings);
            contextMenuStrip.Items.Add(Menu_Separator);

            Menu_Item_AutoRun = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_AutoRun.Text = Resource.Menu_AutoRun;
            // Autorun state is read from the system through Util rather than from WASettings, so
            // the check shows what is actually registered.
            Menu_Item_AutoRun.Checked = Util.IsAutorunSet();
            Menu_Item_AutoRun.Click += Menu_AutoRun_Click;
            contextMenuStrip.Items.Add(Menu_Item_AutoRun);
            contextMenuStrip.Items.Add(Menu_Separator);
            contextMenuStrip.Items.Add(new System.Windows.Forms.ToolStripSeparator());

            Menu_Item_OnionSkin = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_OnionSkin.Text = Resource.Menu_OnionSkin;
            Menu_Item_OnionSkin.Click += Start_OnionSkin_Click;
            contextMenuStrip.Items.Add(Menu_Item_OnionSkin);

            Menu_Item_PenMenu = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_PenMenu.Text = Resource.Menu_PenMenu;
            Menu_Item_PenMenu.Click += Menu_PenMenu_Click;
            Menu_Item_PenMenu.Enabled = true;
            contextMenuStrip.Items.Add(Menu_Item_PenMenu);
            contextMenuStrip.Items.Add(new System.Windows.Forms.ToolStripSeparator());

            Menu_Item_AppUpdates = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_AppUpdates.Text = Resource.Menu_AppUpdate;
            Menu_Item_AppUpdates.Click += Menu_Item_AppUpdates_Click;
            contextMenuStrip.Items.Add(Menu_Item_AppUpdates);
            contextMenuStrip.Items.Add(Menu_Separator);

            Menu_Item_Feedback = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_Feedback.Text = Resource.Menu_Feedback;
            Menu_Item_Feedback.Click += Menu_Feedback_Click;
            contextMenuStrip.Items.Add(Menu_Item_Feedback);
            contextMenuStrip.Items.Add(Menu_Separator);

            Menu_Item_About = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_About.Text = Resource.Menu_About;
            Menu_Item_About.Click += Menu_About_Click;
            contextMenuStrip.Items.Add(Menu_Item_About);
            contextMenuStrip.Items.Add(Menu_Separator);


            Menu_Item_Exit = new System.Windows.Forms.ToolStripMenuItem();
            Menu_Item_Exit.Text = Resource.Menu_Exit;
            Menu_Item_Exit.Click += Menu_Exit_Click;
            contextMenuStrip.Items.Add(Menu_Item_Exit);

            // The icon is built hidden; ShowTrayIcon is what makes it appear, so building and
            // showing can happen at different times.
            TrayIcon.ContextMenuStrip = contextMenuStrip;
            TrayIcon.MouseClick += TrayIcon_MouseClick;
            TrayIcon.MouseMove += TrayIcon_MouseMove;
            TrayIcon.BalloonTipClosed += TrayIcon_BalloonTipClosed;
            TrayIcon.BalloonTipClicked += TrayIcon_BalloonTipClicked;
            TrayIcon.MouseUp += TrayIcon_MouseUp;
            TrayIcon.Icon = Properties.Resources.WriteAnywhere;
            TrayIcon.Text = Constants.Application.Name;
            TrayIcon.Visible = false;
        }

        private void ShowTrayIcon()
        {
            TrayIcon.Visible = true;
            // firstRun decides whether the welcome balloon appears; it is shown for 3000 ms with
            // the localized first-run text.
            if (firstRun)
            {
                ShowTrayIconBalloonTip(3000, Constants.Application.Name, "FirstRunNotification", Resource.FirstRunNotification, System.Windows.Forms.ToolTipIcon.Info, null);
            }
        }

        private void CleanupTrayIcon()
        {
            // Each item is checked for null, so cleanup can run even if InitializeTrayIcon never
            // ran or only partly ran.
            if (Menu_Item_Exit != null)
            {
                Menu_Item_Exit.Dispose();
            }

            if (Menu_Item_About != null)
            {
                Menu_Item_About.Dispose();
            }

            if (Menu_Item_Feedback != null)
            {
                Menu_Item_Feedback.Dispose();
            }

            if (Menu_Item_AppUpdates != null)
            {
                Menu_Item_AppUpdates.Dispose();
            }

            if (Menu_Item_PenMenu != null)
            {
                Menu_Item_PenMenu.Dispose();
            }

            if (Menu_Item_OnionSkin != null)
            {
                Menu_Item_OnionSkin.Dispose();
            }

            if (Menu_Item_AutoRun != null)
            {
                Menu_Item_AutoRun.Dispose();
            }

            if (Menu_Item_Settings != null)
            {
                Menu_Item_Settings.Dispose();
            }

            if (Menu_Item_Enabled != null)
            {
                Menu_Item_Enabled.Dispose();
            }

            if (Menu_Separator != null)
            {
                Menu_Separator.Dispose();
            }
        }

        /// <summary>
        /// Creates every DispatcherTimer and sets its interval and tick handler, but starts none of
        /// them; other code starts and stops them. Intervals come from fields or settings, so those
        /// values must be set before this runs.
        /// </summary>
        private void InitializeTimer()
        {
            var settings = WASettings.getInstance();

            focuschangeTimer = new System.Windows.Threading.DispatcherTimer();
            focuschangeTimer.Tag = null;
            focuschangeTimer.Tick += new EventHandler(focuschangeTimer_Tick);
            // The focus timer's Tag starts as null; reshowUITimer does the same below.
            focuschangeTimer.Interval = new TimeSpan(0, 0, 0, 0, focuschangeTimeout);

            // WRITE-1181: Reduce callback rebuilding requests 
            callbackRebuildTimer = new System.Windows.Threading.DispatcherTimer();
            callbackRebuildTimer.Tick += new EventHandler(callbackRebuildTimer_Tick);
            callbackRebuildTimer.Interval = new TimeSpan(0, 0, 0, 0, callbackRebuildTimeout);

            hideIndicatorTimer = new System.Windows.Threading.DispatcherTimer();
            hideIndicatorTimer.Tick += new EventHandler(hideIndicatorTimer_Tick);
            hideIndicatorTimer.Interval = new TimeSpan(0, 0, 0, 0, hideIndicatorTimeout);

            finalTextConvertTimer = new System.Windows.Threading.DispatcherTimer();
            finalTextConvertTimer.Tick += new EventHandler(textConvertTimer_Tick);
            finalTextConvertTimer.Interval = new TimeSpan(0, 0, 0, 0, mTextConvertTimeoutNormalPen);

            penmenuTimer = new System.Windows.Threading.DispatcherTimer();
            penmenuTimer.Tick += new EventHandler(penmenuTick);
            penmenuTimer.Interval = new TimeSpan(0, 0, 0, 0, penmenuSpan);

            // Mouse re-show delay is a fixed 5 ms, while the touch delay below comes from
            // settings.
            ts_mouse = new TimeSpan(0, 0, 0, 0, 5);

            int delayFromSettings;
            // Any failure reading the touch engagement delay, such as a missing key or a value of
            // the wrong type, falls back to ts_touch_DEFAULT_delay_ms.
            try
            {
                delayFromSettings = SettingsManager.Instance.Get<int>(SettingsKey.EvritraIDOAuthTouchEngagementDelayMS);
            }
            catch
            {
                delayFromSettings = ts_touch_DEFAULT_delay_ms;
            }

            ts_touch = new TimeSpan(0, 0, 0, 0, delayFromSettings);

            reshowUITimer = new System.Windows.Threading.DispatcherTimer();
            reshowUITimer.Tag = null;
            reshowUITimer.Tick += new EventHandler(reshowUITimer_Tick);
            // reshowUITimer starts with the mouse interval; MouseTouchHelper receives the timer
            // itself, so it can act on this instance later.
            reshowUITimer.Interval = ts_mouse;

            MouseTouchHelper.InitializeTimers(reshowUITimer);

            TimeSpan delay;
            // Any exception while reading the delay leaves it at 0 ms. The gesture handler in
            // InitializeInk treats a 0 ms interval as "process at once", so a bad setting turns
            // off waiting for alternate gestures.
            try
            {
                delay = TimeSpan.FromMilliseconds(SettingsManager.Instance.Get<double>(SettingsKey.CommandProcessingDelayMSEC));
            }
            catch (Exception ex)
            {
                delay = TimeSpan.FromMilliseconds(0);
            }
            mCommandProcessingDelayTimer = new System.Windows.Threading.DispatcherTimer();
            mCommandProcessingDelayTimer.Interval = delay;
            mCommandProcessingDelayTimer.Tick += new EventHandler(mCommandProcessingDelayTimer_Tick);

            mIndicatorHideTimer = new System.Windows.Threading.DispatcherTimer();
            // hoverSpan drives the indicator hide delay, separate from hideIndicatorTimer above.
            mIndicatorHideTimer.Interval = new TimeSpan(0, 0, 0, 0, hoverSpan);
            mIndicatorHideTimer.Tick += new EventHandler(mIndicatorHideTimer_Tick);

        }

        private void InitializeInk()
        {
            com.evritra.rallazo.pil.model.Settings settings;
            WASettings waSetting;
            SettingsManager manager;
            
            // The whole setup sits in one try. Any exception logs and skips every step after it,
            // so the page controller, event wiring or indicator list may be left unset.
            try
        {
            settings = com.evritra.rallazo.pil.model.Settings.GetInstance();
            waSetting = WASettings.getInstance();
            manager = SettingsManager.Instance;
            
            // Runs first so the pen set and command pen exist in the shared Settings before the
            // stroke builder and page controller are created.
            SetInkAndOCRLanguage();

            // False is the fallback; it stays false if the setting is missing or cannot be read as
            // a bool.
            IgnorePenBarrelButton = false;
            try
            {
                IgnorePenBarrelButton = manager.Get<bool>(SettingsKey.PenSettingsIgnorePenButton);
            }
            catch
            {

            }

            // Gesture timing and distance thresholds are copied from WASettings into the
            // recognition Settings singleton, so later WASettings changes do not reach the engine
            // until they are copied again.
            settings.StrokeHoldDistanceSquaredThreshold = waSetting.StrokeHoldDistanceSquaredThreshold;
            settings.StrokeHoldStrokeLengthSquaredMinimum = waSetting.StrokeHoldStrokeLengthSquaredMinimum;
            settings.StrokeHoldTimerThresholdMilliseconds = waSetting.StrokeHoldTimerInterval;
            settings.HoldTimerThresholdMilliseconds = waSetting.HoldTimerInterval;
            settings.TapTimerThresholdMilliseconds = waSetting.TapTimerInterval;
            settings.MultiTapMovementThreshold = waSetting.MultiTapMovementThreshold;
            settings.MultiTapTimerThresholdMilliseconds = waSetting.MultiTapTimerInterval;
            settings.BackspaceGestureEnabled = waSetting.BackspaceGestureEnabled;
            
            

            m_strokeBuilder = new StrokeBuilder();
            m_pageController = new PageController();

            com.evritra.rallazo.pil.model.Page page = null;

            // Each initialization builds a fresh page with a single-paragraph layout and hands it
            // to the controller.
            page = new com.evritra.rallazo.pil.model.Page(new WASingleParaLayout());


            m_pageController.SetPage(page);
            // Observer callbacks are posted to the synchronization context current at this call,
            // so on the UI thread they come back on the UI thread.
            m_pageController.RegisterObserver(this, SynchronizationContext.Current);
            // Stroke routing: command strokes go to AddStrokeNodeAsGesture, ink strokes to
            // AddStrokeNode, and erase start and end to OnErase and EndErase.
            m_strokeBuilder.CommandStrokeCollected += new StrokeCollectedDelegate(m_pageController.AddStrokeNodeAsGesture);
            
            mCommandGestureDisambiguationMode = WASettings.getInstance().CommandGestureDisambiguationMode;

            m_strokeBuilder.OnErase += new StrokeCollectedDelegate(m_pageController.OnErase);
            m_strokeBuilder.EndErase += new StrokeCollectedDelegate(m_pageController.EndErase);
            m_strokeBuilder.InkStrokeCollected += new StrokeCollectedDelegate(m_pageController.AddStrokeNode);

            m_pageController.OnNewCommandRecognized += delegate (InkGesturePacket gesturePacket) 
            {
                Util.LogToFile("OnNewCommandRecognized:");
                Util.LogToFile("\tgesture type is " + gesturePacket.GestureType.ToString());
                Util.LogToFile("\tgesture is over ink? " + gesturePacket.OverInk.ToString());
                Util.LogToFile("\tgesture has duplicate ink strokes? " + gesturePacket.DuplicateInkStrokes.ToString());
                Util.LogToFile("\tdelay timer timeout is " + mCommandProcessingDelayTimer.Interval.TotalMilliseconds + " ms");

                // A positive delay means the command is held pending so a later, alternate gesture
                // can still replace it; 0 ms processes it immediately.
                bool waitForAlternateGestures = (mCommandProcessingDelayTimer.Interval.TotalMilliseconds > 0);

                // WRITE-2600
                if (gesturePacket.GestureType == GestureType.Undefined
                    && gesturePacket.DuplicateInkStrokes)
                {
                    return;
                }

                // The gesture preview appears only on an empty page, with a bubble present and the
                // canvas not erasing.
                if (m_pageController.IsPageEmpty() && ocrBubble != null && !m_inkCanvas.EraserMode)
                {
                    var gestureString = GetDisplayNameForGestureType(gesturePacket.GestureType);
                    // GetDisplayNameForGestureType falls back to the enum name, so this test fails
                    // only when a resource string is empty.
                    if (!string.IsNullOrEmpty(gestureString))
                    {
                        try
                        {
                            // WRITE-2164: If stroke hasn't been held, don't show ocr upon converting text before pen up
                            if (StrokeHoldState.Held == mStrokeHoldState && !isOnionSkinEnabled())
                            {
                                // WRITE-3218
                                ocrBubble.UpdateGesture(
                                    gesturePacket,
                                    gestureString,
                                    enableOCRPreview);
                            }
                        }
                        catch (Exception ex)
                        {
                            // A failing preview update is logged and swallowed, so the command
                            // still goes on to be processed below.
                            Util.LogToFile("UpdateGesture Exception ", ex);
                        }
                    }
                }

                if (waitForAlternateGestures)
                {
                    // WRITE-2461
                    TimerManager.RefreshTimer(mCommandProcessingDelayTimer);
                    // Only the latest packet is kept; a second gesture arriving before the timer
                    // ticks overwrites the first in mPendingCommandGesture.
                    mPendingCommandGesture = gesturePacket;

                    // WRITE-2861: Hide toolbar while we wait for the pending gesture to process, since many processes
                    // show white screens
                    m_inkCanvas.NotifyStrokesAreInterpretedAsCommand(gesturePacket.StrokeCollection, gesturePacket.GestureType);
                }
                else
                {
                    // With no delay, the command is handled synchronously inside the event; the stroke
                    // still being drawn for a known gesture is not collected as ink as well.
                    if (gesturePacket.GestureType != GestureType.Undefined)
                        m_inkCanvas.NotifyStrokesAreInterpretedAsCommand(gesturePacket.StrokeCollection, gesturePacket.GestureType);
                    // Runs synchronously inside the controller's event, in contrast to the delayed
                    // path where the timer tick handles the pending packet.
                    m_pageController_OnNewCommandRecognized(gesturePacket);
                }
            };

            m_pageController.OnNewTextRecognized += m_pageController_OnNewTextRecognized;
            // When a page recognition command finishes, the text is inserted tagged
            // INSERTED_DEWRITTEN, the in-progress flag is cleared and the drawing mode is reset,
            // in that order.
            m_pageController.OnRecognitionPageCmdFinished += delegate()
            {
                ocrBubble_TextCommand(Metrics.InsertTextType.INSERTED_DEWRITTEN);
                m_isDrawing_recognitionInProgress = false;
                ResetDrawingMode();
            };

            _writeableCanvasIndicators = new List<WriteableIndicator>();
            mWriteableIndicatorCondition = WASettings.getInstance().WriteableIndicatorCondition;

            // Records the window that is foreground at startup as the initial target.
            foregroundWindowPtr = Native.GetForegroundWindow();
            }
            catch( Exception ex )
            {
                DesktopLogger.WriteLine( "Caught Unhandled exception from InitializeInk: ", ex );
            }
        }

        /// <summary>
        /// Refreshes recognizers, the OCR and spell-check language, and the current and command
        /// pens in the shared recognition Settings. Both InitializeInk and OnReloadSettings call
        /// it, so it must be safe to repeat.
        /// </summary>
        private void SetInkAndOCRLanguage()
        {
            com.evritra.rallazo.pil.model.Settings settings = com.evritra.rallazo.pil.model.Settings.GetInstance();
            WASettings waSetting = WASettings.getInstance();
            SettingsManager manager = SettingsManager.Instance;

            var inkManager = new InkManager();
            // The recognizer list is read from a new WinRT InkManager on each call, so installed
            // handwriting recognizers are picked up on reload.
            m_inkRecognizerList = inkManager.GetRecognizers();

            InitWASettings.SetOCRLanguage();

            // Spell checking is set to the language InitWASettings reports after the OCR language
            // has been set.
            SpellCheckManager.Instance(InitWASettings.GetCurrentLanguage());

            string initialInkColor;
            double initialInkThickness = 9;
            try
            {
                // Ink-tool colour and thickness are used when the pen menu is in INK mode, or when
                // it is in a non-default mode and was in INK before erasing. Otherwise, including
                // when no pen menu window exists yet, the default pen style is used.
                if ((null != mPenMenuWindow)
                    && (mPenMenuWindow._penMenu.PenMode == PenMenu.PEN_MODE.INK ||
                    (mPenMenuWindow._penMenu.PenMode != default(PenMenu.PEN_MODE)
                    && mPenMenuWindow._penMenu.PenModeBeforeErase == PenMenu.PEN_MODE.INK)))
                {
                    initialInkColor = manager.Get<string>(SettingsKey.Ink_Tool_Color);
                    initialInkThickness = manager.Get<double>(SettingsKey.Ink_Tool_Thickness);
                }
                else
                {
                    initialInkColor = manager.Get<string>(SettingsKey.PenSettingsDefaultStyleColor);
                    initialInkThickness = manager.Get<double>(SettingsKey.PenSettingsDefaultStrokeThickness);
                }
            }
            catch
            {
                // Thickness is read after colour, so whenever this catch runs the thickness is
                // still the initial 9.
                initialInkColor = "#FF000000"; //WithStroke Redesign, WRITE-2973, switch to Black as the default
            }
            Windows.UI.Color colorToDraw = GetColorFromHex(initialInkColor);
            settings.SetCurrentPenSet(colorToDraw, initialInkThickness, "Default");

            // This read and conversion have no local catch, so a missing or unparsable command
            // colour throws out of this method.
            var command_color = GetColor(manager.Get<string>(SettingsKey.PenSettingsCommandStrokeColor));
            // The command pen shares the ink thickness chosen above but uses its own colour.
            settings.CommandPen = new com.evritra.rallazo.pil.model.Pen(command_color, initialInkThickness, "Default", default(MotionEvent.SourceType));
        }

        private void LoadSettings()
        {
            var manager = SettingsManager.Instance;
            var waSetting = WASettings.getInstance();

            // Both subscriptions are added on every call, so a second call would make each handler
            // run twice per event.
            waSetting.PropertyChanged += WASettings_PropertyChanged;
            manager.ReloadSettings += OnReloadSettings;

            m_touchMode = waSetting.TouchMode;

            LoadSettingInternal();

            // The hover flag is checked only after LoadSettingInternal has run. Multitouch passes
            // false and single touch passes true; any other touch mode makes no call.
            if(m_globalHoverEnabled)
            {
                if (m_touchMode == TouchMode.MULTITOUCH)
                {
                    Native.SubscribeToTouchReports(false);
                }
                else if (m_touchMode == TouchMode.SINGLETOUCH)
                {
                    Native.SubscribeToTouchReports(true);
                }
            }

            // WRITE-2037: set our apps UI style to Win8 touch or Win8 desktop
            ChangeStyleForInputMode(m_touchMode);
        }

        private void OnReloadSettings()
        {
            LoadSettingInternal();
            if(ocrBubble != null)
            {
                // The bubble gets the reloaded preview word limit and placement; placement is on
                // top only for the exact lowercase value "above".
                ocrBubble.MaxWordsViewedInPreview = maxWordsViewedInPreview;
                ocrBubble.ShouldBeOnTop = ocrPreviewOpenMode == "above";
            }
            // The language setting is so critical for writeit (both ink and ocr) running correctly,
            // we should only update the setting based on the user selection (or system default)
            SetInkAndOCRLanguage();

            // WRITE-2861: Enable debounced conversion if onion skin has reloaded the app
            if (isOnionSkinEnabled())
            {
                // With onion skin active, automatic stroke conversion is switched off after each
                // reload.
                enableStrokeAutoConversion = false;
            }
        }

        /// <summary>
        /// Maps a gesture to its localized preview label. Both strikethrough speeds share one
        /// label, both paragraph kinds share the insert-text label, and undefined or unlisted
        /// gestures show their enum name.
        /// </summary>
        private string GetDisplayNameForGestureType(GestureType gestureType)
        {
            string result = string.Empty;

            switch (gestureType)
            {
                case GestureType.Undefined:
                default:
                    result = gestureType.ToString();
                    break;

                case GestureType.SelectText:
                    result = Resource.OCRPreview_Gesture_SelectText;
                    break;

                case GestureType.HorizontalStrikethroughNormal:
                case GestureType.HorizontalStrikethroughFast:
                    result = Resource.OCRPreview_Gesture_Strikethrough;
                    break;

                case GestureType.EraseAll:
                    result = Resource.OCRPreview_Gesture_EraseAll;
                    break;

                case GestureType.SpaceGesture:
                    result = Resource.OCRPreview_Gesture_InsertSpace;
                    break;

                case GestureType.NewLineGesture:
                    result = Resource.OCRPreview_Gesture_Return;
                    break;

                case GestureType.DeleteGesture:
                    result = Resource.OCRPreview_Gesture_Delete;
                    break;

                case GestureType.Tab:
                    result = Resource.OCRPreview_Gesture_Tab;
                    break;

                case GestureType.ParagraphRecognized:
                case GestureType.OverInkParagraphRecognized:
                    result = Resource.OCRPreview_Gesture_InsertText;
                    break;

            }

            return result;
        }

        private Windows.UI.Color GetColor(string color)
        {
            // ColorConverter accepts named colours and hex forms such as "#FF000000", which gives
            // A 255 and R, G, B 0. An unparsable string throws rather than falling back.
            System.Windows.Media.Color result = (System.Windows.Media.Color)System.Windows.Media.ColorConverter.ConvertFromString(color);
            return Windows.UI.Color.FromArgb(result.A, result.R, result.G, result.B);
        }

        private Windows.UI.Color GetColorFromHex(string colorHex)
        {
            // Unlike GetColor, this never throws: any parse failure returns opaque black. For
            // example, "#FF0000" yields A 255, R 255, G 0, B 0.
            Windows.UI.Color color = Windows.UI.Colors.Black; //WithStroke Redesign, WRITE-2973, switch to Black (ff000000) as the default
            try
            {
                // FromHtml accepts #RRGGBB, #AARRGGBB and named colours.
                System.Drawing.Color colorInHex = System.Drawing.ColorTranslator.FromHtml(colorHex);
                Byte A = colorInHex.A;
                Byte R = colorInHex.R;
                Byte G = colorInHex.G;
                Byte B = colorInHex.B;
                color = Windows.UI.Color.FromArgb(A, R, G, B);
            }
            catch
            {
                color = Windows.UI.Colors.Black;//WithStroke Redesign, WRITE-2973, switch to Black (ff000000) as the default
            }
            return color;
        }

        /// <summary>
        /// WRITE-3728-consolidate initialization code better
        /// </summary>
        /// <param name="sender">unused</param>
        /// <param name="e">unused</param>
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Settings load first so the touch mode and UI style are set before the window handle
            // is configured.
            LoadSettings();
            ScalingHelper.getInstance().RefreshFactors(ApplicationWindowRectangle);
            // The handle returned here is the one later used for hooks, power notifications and
            // topmost placement.
            m_hWnd = Native.SetWindow_NoActivate(this);

            Native.SetWindowLong(m_hWnd, -21, 1);

            // WRITE-2832 - Search hidden owner once
            if (System.IntPtr.Zero == hWndHiddenOwner)
            {
                hWndHiddenOwner = Native.GetWindow(m_hWnd, Native.GetWindowCmd.GW_OWNER);
            }

            // Set the window to be topmost.
            Native.SetOwningWindowTopmost(m_hWnd, Native.HWND_TOPMOST, hWndHiddenOwner, 0, 0, 0, 0);
            // The OCR bubble is created last, after the window is topmost.
            InitOCRBubble();

        }

        private void CreateSaveLocationNotificationWindow()
        {
            mSaveNotificationWindow = new SaveNotificationWindow();
            mSaveNotificationWindow.SaveLocationClick += ClickedOnSaveLocationLink;
        }

        private void ClickedOnSaveLocationLink(object sender, RoutedEventArgs e)
        {
            if (this.isOnionSkinEnabled())
            {
                OnionSkin_End();
            }
        }

        private async void CreateNewSettingsWindow(bool show = true)
        {
            // The settings container and tips are built only when the window has no DataContext
            // yet, so callbacks are attached once per window instance.
            InitSettingsAsync();
            // Each call makes a new settings window with its container and tips; at start it is
            // made hidden (show false), after a restore or failure it is shown at once.
            if (mSettingsWindow.DataContext == null)
            {
                mSettingsWindow.DataContext = new SettingsContainer(
                    CurrentBackupFileFolder,
                    SettingsHasBeenUpdated,
                    SettingsEnableWriteChange,
                    SettingsOnboardingEngaged,
                    SettingsAttachToWordsEnabled,
                    SettingsDisplayInkingInPendingText,
                    OnBoardingManager.LaunchOnboardingComm.Execute);
                mSettingsWindow.InitSettingLanguages();
                OnBoardingManager.CreateTips(mSettingsWindow, penmenuControl);
            }
            // With show false the window is prepared but left hidden, and no state-change
            // subscription is added.
            if (!show)
                return;

            // An already visible window is closed before being shown again, so the show below
            // always starts fresh.
            if (mSettingsWindow.IsVisible)
            {
                mSettingsWindow.CloseSettingsWindow(new RoutedEventArgs());
            }

            // Subscribing on each show means repeated shows add the state-change handlers again,
            // unless the called method guards against it.
            SubscribeToWindowStateChangeEvents(mSettingsWindow);
            mSettingsWindow.Show(true);
            mSettingsWindow.CancelButton.Focus();

            await Task.Delay(0);// WRITE-3733-needed for settings window fixed focus

            SetSettingsWindowFocus();

        }

        private void SettingsOnboardingEngaged()
        {
            // Settings are completed before the onboarding sequence starts, which launches all
            // tips.
            OnSettingsOptionCompleted();
            EngageOnboardingSequence(OnBoardingManager.LaunchAllTips);
        }

        private void RestoreOnionSkin()
        {
            // Reapplies the saved onion-skin state: Normal and Fullscreen reopen through their
            // click handlers, Closed ends it, and Minimized does nothing.
            switch (restoreOnionSkinState)
            {
                case ONIONSKINSTATE.Normal:
                    NormalState_OnionSkin_Click(null, null);
                    break;
                case ONIONSKINSTATE.Fullscreen:
                    // The fullscreen flag is set on an existing window before the fullscreen
                    // handler runs; with no window the handler runs alone.
                    if (mOnionSkinWindow != null)
                    {
                        mOnionSkinWindow.EngageFullscreen();
                    }
                    FullscreenMode_OnionSkin_Click(null, null);
                    break;
                case ONIONSKINSTATE.Closed:
                    OnionSkin_End();
                    break;
                case ONIONSKINSTATE.Minimized:
                    break;
            }
            // The saved state is reset after every call, so a second call without a new saved
            // state runs the Closed branch and ends onion skin.
            restoreOnionSkinState = ONIONSKINSTATE.Closed;
        }

        private void SettingsEnableWriteChange(bool isSwitched)
        {
            // EnableWRITEit is called only when the switch value equals DisabledInTray. For
            // example, with DisabledInTray true, turning the switch on passes true and makes the
            // call, while turning it off does nothing.
            if (isSwitched == DisabledInTray)
                EnableWRITEit(isSwitched, true, false);
        }

        private void OnSettingsCloseButtonClick()
        {
            // Closing through the button clears the flag, so the settings window is not brought
            // back later.
            restoreSettingsWindow = false;
        }
    }


}
