/*
 * Wires up the main window's helper windows and settings. It rebuilds the settings window after a
 * restore and creates the pen menu and password notification windows unless the user opted out. It
 * switches the pen menu between annotation and text-input layouts, reads settings into fields with
 * fallback defaults, and builds separate canvas and global gesture detectors. On closing it stops
 * hooks, system event subscriptions and touch injection, then shuts the application down with an
 * exit code when one is stored. Shared fields such as mPenMenuWindow, mSettingsWindow, ocrBubble
 * and m_inkCanvas can be null, so handlers check them before use.
 */
using com.evritra.OCRPreviewControl;
using com.evritra.penmenu;
using com.evritra.rallazo.pil;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.utilities;
using com.evritra.utilities.Utility;
using com.evritra.utilities.writeit;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using Evritra.CertificateValidation;
using Microsoft.Win32;
using System;
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Windows;
using System.Windows.Automation;
using System.Windows.Controls;
using System.Windows.Forms;
using System.Windows.Ink;
using System.Windows.Input;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Animation;
using System.Windows.Threading;
using Timer = System.Timers.Timer;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        /// <summary>
        /// Rebuilds the settings window after a restore, keeping its position, owner and onboarding
        /// state. If a culture was configured before the restore, the OCR language is cleared and a
        /// restart is requested in the finally block. Any exception during the rebuild is
        /// logged.
        /// </summary>
        private void SettingsRestored(object sender, RoutedEventArgs e)
        {
            // Declared outside the try so the finally block can read it; it stays false if
            // anything throws before the culture check below.
            bool resetOcrLanguage = false;
            try
            {
                if (mPenMenuWindow != null)
                {
                    mPenMenuWindow.UpdateSkinAfterRestoreSettings();
                }
                //Check For previous save location and update back into settings
                //Save location user selected for Save and Share feature. Default to My Docs
                mSettingsWindow.CurrentSaveLocation = OnionSkinWindow.GetSaveLocationFromSettings();
                // The old window's position is captured before it is hidden and replaced, so the
                // rebuilt window reopens at the same spot.
                double left = mSettingsWindow.Left, top = mSettingsWindow.Top;

                if (mSettingsWindow.IsVisible)
                    mSettingsWindow.HideSettings(false);

                // Read before the rebuild; the finally block then clears the OCR language and
                // restarts even if a later step throws.
                resetOcrLanguage = ConfiguredCultureInfoHasValue();
                ToastMaster.Instance.Reset();
                // The owner is read from the old settings window before CreateNewSettingsWindow
                // runs, then handed to the new one.
                Window owner = mSettingsWindow.Owner;
                Window verifiedOwner = null;
                try
                {
                    verifiedOwner = owner;
                }
                catch
                {
                    verifiedOwner = writeanywhere;
                }
                CreateNewSettingsWindow();
                mSettingsWindow.ShowSettings(true);

                // Position, topmost and owner are set after ShowSettings, so they replace whatever
                // the show call applied.
                mSettingsWindow.Left = left;
                mSettingsWindow.Top = top;
                mSettingsWindow.Topmost = true;
                mSettingsWindow.Owner = verifiedOwner;

                // The onboarding flag lives on MainWindow, not on the settings window, so it has
                // to be reapplied to each rebuilt window.
                if (onboardingTipsDisabled)
                    mSettingsWindow.DisableOnboardingButton();

                ChangeStyleForInputMode(TouchMode.FINGER);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("SettingsRestored Exception", ex);
            }
            finally
            {
                // Runs on both success and failure; mSettingsWindow is checked because the rebuild
                // may not have completed.
                if (resetOcrLanguage)
                {
                    if (mSettingsWindow != null)
                    {
                        mSettingsWindow.ClearOcrLanguageAndRestart();
                    }
                }

            }
        }

        /// <summary>
        /// Returns true only when a culture is configured and its name is not blank; a null
        /// culture, an empty name or a whitespace-only name all give false.
        /// </summary>
        private bool ConfiguredCultureInfoHasValue()
        {
            if (LanguageManager.Instance.ConfiguredCultureInfo != null)
            {
                string name = LanguageManager.Instance.ConfiguredCultureInfo.Name;
                if (!string.IsNullOrWhiteSpace(name))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// While the onion skin is enabled, the settings window stays open when it loses focus.
        /// </summary>
        private void SettingsWindowLostFocus()
        {
            if (!isOnionSkinEnabled() && mSettingsWindow.IsVisible)
                mSettingsWindow.HideSettings(true);
        }

        /// <summary>
        /// The onion skin is closed by posting SC_CLOSE, which is asynchronous, so the close goes
        /// through that window's normal close handling after this method returns.
        /// </summary>
        private void OnSettingsOptionCompleted()
        {
            if (mSettingsWindow != null)
                mSettingsWindow.HideSettings(false);

            if (isOnionSkinEnabled())
            {
                WindowInteropHelper interopHelper = new WindowInteropHelper(mOnionSkinWindow);
                Native.PostMessage(interopHelper.Handle, Native.WM_SYSCOMMAND, new IntPtr(Native.SC_CLOSE), IntPtr.Zero);
            }
        }

        #region Pen menu setup

        private void CreateNewPenMenuWindow()
        {
            bool optOutPenMenu = false;

            try
            {
                // The opt-out is read from LocalMachine first. Only when that value is false is
                // the System location consulted, and a true value found there is copied to
                // LocalMachine so the first lookup finds it next time.
                SettingsManager.Instance.TryGet(SettingsKey.OptOutPenMenu, out optOutPenMenu, SettingsLocation.LocalMachine);
                if (!optOutPenMenu)
                {
                    SettingsManager.Instance.TryGet(SettingsKey.OptOutPenMenu, out optOutPenMenu, SettingsLocation.System);
                    if (optOutPenMenu)
                    {
                        SettingsManager.Instance.Set(SettingsKey.OptOutPenMenu, optOutPenMenu, SettingsLocation.LocalMachine);
                    }
                }
            }
            catch
            {
                // If either lookup throws, the menu is treated as wanted and is created.
                optOutPenMenu = false;
            }

            // When opted out, no menu is built and mPenMenuWindow is left as it was; every pen
            // menu handler checks it for null.
            if (!optOutPenMenu)
            {
                mPenMenuWindow = new PenMenuWindow();
                mPenMenuWindow.SettingsItemClick += new EventHandler<RoutedEventArgs>(penmenu_SettingsItemClick);
                mPenMenuWindow.EraserItemClick += new EventHandler<RoutedEventArgs>(penmenu_EraserItemClick);
                mPenMenuWindow.InkingToolClick += new EventHandler<RoutedEventArgs>(penmenu_InkingToolClick);
                mPenMenuWindow.HighlighterToolClick += new EventHandler<RoutedEventArgs>(penmenu_HighlighterToolClick);
                mPenMenuWindow.TextEditorToolClick += new EventHandler<RoutedEventArgs>(penmenu_TextEditorToolClick);
                mPenMenuWindow.InkChange += new EventHandler<RoutedEventArgs>(penmenu_InkChange);
                mPenMenuWindow.Paste += new EventHandler<RoutedEventArgs>(mPenMenuWindow_Paste);
                mPenMenuWindow.Cut += new EventHandler<RoutedEventArgs>(mPenMenuWindow_Cut);
                mPenMenuWindow.Copy += new EventHandler<RoutedEventArgs>(mPenMenuWindow_Copy);
                mPenMenuWindow.OpacityChanged += new EventHandler<double>(Opacity_OnionSkin_Changed);
                // The WPF owner is set here, and the native owner is set further down through
                // WindowInteropHelper.
                mPenMenuWindow.Owner = this;
                mPenMenuWindow.DisableEraser(false);
                mPenMenuWindow.Trash_OnPenu_Clicked += new EventHandler<RoutedEventArgs>(TrashOnPenMenu_Clicked);
                mPenMenuWindow.PenMenuNonFlyoutClick += new EventHandler<RoutedEventArgs>(CloseFlyoutsOnNonFlyoutClick);
                mPenMenuWindow.PenMenuClosing += new EventHandler<CancelEventArgs>(PenMenuClosing);
                mPenMenuWindow.PenMenuHideOnClosedClick += new EventHandler<RoutedEventArgs>(PenMenuHideOnCloseClick);
                mPenMenuWindow.PenMenuFinishMove += new EventHandler<EventArgs>(PenMenuMoved);
                mPenMenuWindow.UndoItemClick += new EventHandler<RoutedEventArgs>(penmenu_UndoItemClick);
                // The menu is built hidden; it becomes visible only when other code shows it.
                mPenMenuWindow.Hide(false);

                wih_PenMenuWindow = new WindowInteropHelper(mPenMenuWindow);
                // Uses m_hWnd, which OnSourceInitialized assigns, so this method must run after
                // the window's source is initialized.
                wih_PenMenuWindow.Owner = m_hWnd;
                // A tap on the menu leaves the window being written in active, so that its cut,
                // copy and paste reach that window, as the OCR bubble and the note toolbar do.
                Native.SetWindow_NoActivate(mPenMenuWindow);
            }
            // Called whether or not a menu was created; it does nothing when mPenMenuWindow is
            // null.
            ChangePenMenuToAnnotationMode();
        }

        /// <summary>
        /// In annotation layout the editor and settings panels are collapsed, the opacity panel is
        /// shown, the height becomes 650 and the close button is hidden. The ink and highlighter
        /// colors are then reapplied from their saved hex strings.
        /// </summary>
        private void ChangePenMenuToAnnotationMode()
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.EditorPanel.Visibility = Visibility.Collapsed;
                mPenMenuWindow._penMenu.SettingsPanel.Visibility = Visibility.Collapsed;
                mPenMenuWindow._penMenu.OpacityPanel.Visibility = Visibility.Visible;
                mPenMenuWindow._penMenu.Height = 650d;
                var button = mPenMenuWindow._penMenu.GetCloseButton();
                if (button != null)
                {
                    button.Visibility = Visibility.Collapsed;
                }

                string inkingToolHex = GetPenStrokeColorFromSettings();
                string highlighterHex = GetHighlightColorFromSettings();

                mPenMenuWindow._penMenu.SetDrawingInkColorByHex(inkingToolHex, this, null);
                mPenMenuWindow._penMenu.SetHighlighterColorByHex(highlighterHex, this, null);
            }
        }

        /// <summary>
        /// Reverses the annotation layout: editor and settings panels visible, opacity panel
        /// collapsed, height 530 and close button shown. Unlike annotation mode, it leaves the ink
        /// colors as they are.
        /// </summary>
        private void ChangePenMenuToTextInputMode()
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.EditorPanel.Visibility = Visibility.Visible;
                mPenMenuWindow._penMenu.SettingsPanel.Visibility = Visibility.Visible;
                mPenMenuWindow._penMenu.OpacityPanel.Visibility = Visibility.Collapsed;
                mPenMenuWindow._penMenu.Height = 530d;
                var button = mPenMenuWindow._penMenu.GetCloseButton();
                if (button != null)
                {
                    button.Visibility = Visibility.Visible;
                }
            }
        }

        /// <summary>
        /// Saves the position after every finished drag, so a restart puts the menu back where the
        /// user left it.
        /// </summary>
        private void PenMenuMoved(object sender, EventArgs e)
        {
            SavePenMenuLocation();
        }

        /// <summary>
        /// Open flyouts are closed and the position is saved before hiding, then the click is
        /// logged with the current device mode.
        /// </summary>
        private void PenMenuHideOnCloseClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
                SavePenMenuLocation();
                HidePenMenuWindow(true);
                var deviceModeForMetrics = Metrics.GetCurrentDeviceMode();
                WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.ClosePenMenuButton.ToString(), deviceModeForMetrics);

                return;
            }
        }

        /// <summary>
        /// Has no null check of its own, so callers must make sure mPenMenuWindow exists. Both
        /// coordinates are written without a location argument, so SettingsManager's default
        /// location applies.
        /// </summary>
        private void SavePenMenuLocation()
        {
            double left = mPenMenuWindow.Left;
            double top = mPenMenuWindow.Top;

            SettingsManager.Instance.Set(SettingsKey.PenMenuLocationX, left);
            SettingsManager.Instance.Set(SettingsKey.PenMenuLocationY, top);
        }

        /// <summary>
        /// Flyouts are closed while the menu closes, so none stays open without its menu.
        /// </summary>
        private void PenMenuClosing(object sender, CancelEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }

        private void CloseFlyoutsOnNonFlyoutClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
            }
        }


        /// <summary>
        /// Turns eraser mode off when the inking tool is chosen; the eraser handler below turns it
        /// on.
        /// </summary>
        private void OnionSkinPenMenu_InkingToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }

        private void OnionSkinPenMenu_EraserItemClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = true;
            }

        }

        #endregion

        #region Password notification Window

        /// <summary>
        /// Uses the same two-level lookup as the pen menu, but the System fallback depends on
        /// whether the LocalMachine key was found, not on its value. A stored false at LocalMachine
        /// therefore stops the fallback. The result is kept in _optOutPasswordNotification, which
        /// the opt-out click handler also updates.
        /// </summary>
        private void CreateNewPasswordWarningNotificationWindow()
        {
            try
            {
                // Look for the setting at the device level first.
                if(!SettingsManager.Instance.TryGet(SettingsKey.OptOutPasswordNotification, out _optOutPasswordNotification, SettingsLocation.LocalMachine))
                {
                    // If this is not found, check for the setting at the default level as a fail safe
                    SettingsManager.Instance.TryGet(SettingsKey.OptOutPasswordNotification, out _optOutPasswordNotification, SettingsLocation.System);

                    //If this true, then set the device level setting to hide the popup.
                    if (_optOutPasswordNotification)
                    {
                        SettingsManager.Instance.Set(SettingsKey.OptOutPasswordNotification, _optOutPasswordNotification, SettingsLocation.LocalMachine);
                    }
                }
            }
            catch
            {
                // A failed read means the notification stays enabled.
                _optOutPasswordNotification = false;
            }

            if (!_optOutPasswordNotification)
            {
                mPasswordNotificationWindow = new PasswordNotificationWindow();
                mPasswordNotificationWindow.Owner = GetWindow(this);
                mPasswordNotificationWindow.PasswordOptOutClick += new EventHandler<RoutedEventArgs>(mPasswordNotificationWindow_PasswordOptOutClick);
                HidePasswordFieldNotification();
            }
        }

        /// <summary>
        /// The window's opt-out state is written to LocalMachine, which is the location
        /// CreateNewPasswordWarningNotificationWindow checks first on the next start.
        /// </summary>
        private void mPasswordNotificationWindow_PasswordOptOutClick(object sender, RoutedEventArgs e)
        {
            _optOutPasswordNotification = mPasswordNotificationWindow.IsOptedOut;
            SettingsManager.Instance.Set(SettingsKey.OptOutPasswordNotification, _optOutPasswordNotification, SettingsLocation.LocalMachine);
        }

        #endregion

        /// <summary>
        /// Unfreezes the indicator, refreshes the final text-convert timer and re-enables the
        /// settings entry on the OCR bubble once settings lose activation.
        /// </summary>
        private void SettingsDeactivated()
        {
            _freezeIndicatorOnSettingsMenu = false;
            TimerManager.RefreshTimer(finalTextConvertTimer);
            if (ocrBubble != null)
            {
                ocrBubble.EnableSettings();
            }
        }

        #region Tutorial

        private void ShowTutorial()
        {
            this.Tutorial_SetFirstRun();

            // The tutorial executable is looked up next to the application. Its culture argument
            // takes the current UI culture name, so a French UI produces "/culture:fr-FR".
            string tutorialExeLocation = Path.Combine(AppDomain.CurrentDomain.SetupInformation.ApplicationBase, "WRITEit-Tutorial.exe");
            string cultureValue = "/culture:" + System.Threading.Thread.CurrentThread.CurrentUICulture.Name;
            StartWithoutWindow(tutorialExeLocation, cultureValue, false);

            // Closes settings, and the onion skin if it is enabled, once the tutorial has been
            // launched.
            this.OnSettingsOptionCompleted();
        }

        private void SettingsTutorialLanuch()
        {
            this.LogMetrics_Object(Metrics.ObjectName.TutorialLaunch);

            this.ShowTutorial();
        }

        #endregion

        /// <summary>
        /// Every value except scaling is read from the System location, and a missing key falls
        /// back to a default. The defaults are auto conversion on, OCR preview on, 100 preview
        /// words, "above" orientation, and convert timeouts of 1400, 3000 and 600 for normal pen,
        /// normal finger and short pen. Short finger uses ts_touch_DEFAULT_delay_ms and the key
        /// delay uses SENDKEYINPUTTIMEDELAY.
        /// </summary>
        private void LoadSettingInternal()
        {
            bool hasKey;

            // Check for 'auto Text Convert'
            hasKey = SettingsManager.Instance.TryGet(SettingsKey.StrokeAutoConversionEnabled, out bool strokeConversion, SettingsLocation.System);
            enableStrokeAutoConversion = hasKey ? strokeConversion : true;

            // Check for app gestures
            hasKey = SettingsManager.Instance.TryGet(SettingsKey.AppGesturesEnabled, out bool gesturesEnabled, SettingsLocation.System);
            // With no gestures key, both the canvas and mGesturesEnabled keep their current
            // values.
            if (hasKey)
            {
                if (m_inkCanvas != null)
                {
                    m_inkCanvas.GesturesEnabled = gesturesEnabled;
                }
                mGesturesEnabled = gesturesEnabled;
            }

            // Check For Preview mode Stuff
            hasKey = SettingsManager.Instance.TryGet(SettingsKey.OCRPreviewEnabled, out enableOCRPreview, SettingsLocation.System);
            enableOCRPreview = hasKey ? enableOCRPreview : true;
            if (ocrBubble != null)
            {
                ocrBubble.IsOCRPreviewEnabled = enableOCRPreview;
            }

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.OCRPreviewMaxWords, out maxWordsViewedInPreview, SettingsLocation.System);
            this.maxWordsViewedInPreview = hasKey ? maxWordsViewedInPreview : 100;

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.OCRPreviewOrientation, out ocrPreviewOpenMode, SettingsLocation.System);
            ocrPreviewOpenMode = hasKey ? ocrPreviewOpenMode : "above";

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.NormalPenInkReady, out mTextConvertTimeoutNormalPen, SettingsLocation.System);
            this.mTextConvertTimeoutNormalPen = hasKey ? mTextConvertTimeoutNormalPen : 1400;

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.NormalFingerInkReady, out mTextConvertTimeoutNormalFinger, SettingsLocation.System);
            this.mTextConvertTimeoutNormalFinger = hasKey ? mTextConvertTimeoutNormalFinger : 3000;

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.ShortPenInkReady, out mTextConvertTimeoutShortPen, SettingsLocation.System);
            this.mTextConvertTimeoutShortPen = hasKey ? mTextConvertTimeoutShortPen : 600;

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.ShortFingerInkReady, out mTextConvertTimeoutShortFinger, SettingsLocation.System);
            this.mTextConvertTimeoutShortFinger = hasKey ? mTextConvertTimeoutShortFinger : ts_touch_DEFAULT_delay_ms;

            hasKey = SettingsManager.Instance.TryGet(SettingsKey.SendKeyInputTimeDelay, out _sendKeyInputTimeDelay, SettingsLocation.System);
            _sendKeyInputTimeDelay = hasKey ? _sendKeyInputTimeDelay : SENDKEYINPUTTIMEDELAY;

            //get scaling value from settings, if it is not there,
            //default to 1.0.
            string scaleValueAsString = "1.0";
            // An out argument is always assigned, so the initial "1.0" is overwritten even when
            // the key is missing. The blank check below restores it.
            SettingsManager.Instance.TryGet(SettingsKey.ScalingExtension, out scaleValueAsString, SettingsLocation.LocalMachine);
            if( String.IsNullOrWhiteSpace(scaleValueAsString) )
            {
                scaleValueAsString = "1.0";
            }
            // Invariant culture makes "1.1" parse the same on every locale. The result is then
            // clamped to 0.75–1.25, so "1.5" becomes 1.25 and "0.5" becomes 0.75.
            var scalingFactor = Convert.ToSingle( scaleValueAsString,System.Globalization.CultureInfo.InvariantCulture );
            if (FloatUtility.LessThan(scalingFactor, 0.75f))
                scalingFactor = 0.75f;
            else if (FloatUtility.GreaterThan(scalingFactor, 1.25f))
                scalingFactor = 1.25f;
            ScalingHelper.getInstance().ManualScalingFactor = scalingFactor;
        }

        #region Automation Focus Changed

        /// <summary>
        /// The wrapper is initialized before registering, and the handler is kept in focusHandler;
        /// OnClosing sets that field to null.
        /// </summary>
        public void SubscribeToFocusChange()
        {
            AutomationWrapper.Initialize();

            focusHandler = new AutomationFocusChangedEventHandler(OnFocusChanged);
            AutomationWrapper.AddAutomationFocusChangedEventHandler(focusHandler);
        }
        #endregion        

        /// <summary>
        /// The canvas detector recognizes tap, hold and stroke-hold, with separate events for
        /// completion and cancellation. It is attached only if the canvas already exists. The
        /// global detector recognizes taps only.
        /// </summary>
        private void InitializeGestureRecognizer()
        {
            mCanvasGestureDetector = new MotionGestureDetector();
            mCanvasGestureDetector.EnabledGestures = MotionGestureDetector.GestureType.TAP | MotionGestureDetector.GestureType.HOLD | MotionGestureDetector.GestureType.STROKE_HOLD;
            mCanvasGestureDetector.onTap += mCanvasGestureDetector_onTap;
            mCanvasGestureDetector.onHold += mCanvasGestureDetector_onHold;
            mCanvasGestureDetector.onHoldCompleted += mCanvasGestureDetector_onHoldCompleted;
            mCanvasGestureDetector.onStrokeHold += mCanvasGestureDetector_onStrokeHold;
            mCanvasGestureDetector.onStrokeHoldCanceled += mCanvasGestureDetector_onStrokeHoldCanceled;
            mCanvasGestureDetector.onStrokeHoldCompleted += mCanvasGestureDetector_onStrokeHoldCompleted;

            if (m_inkCanvas != null)
                m_inkCanvas.GestureDetector = mCanvasGestureDetector;

            mGlobalGestureDetector = new MotionGestureDetector();
            mGlobalGestureDetector.EnabledGestures = MotionGestureDetector.GestureType.TAP;
            mGlobalGestureDetector.onTap += mGlobalGestureDetector_onTap;
        }

        /// <summary>
        /// The on-screen keyboard is restored to its starting state unless the system is shutting
        /// down. Metrics are logged, the tutorial is told to close and resources are released when
        /// initialized. The teardown after base.OnClosing runs without checking e.Cancel.
        /// </summary>
        protected override void OnClosing(CancelEventArgs e)
        {
            if (!SystemShutdown)
                OSKHandler.getInstance().RevertOSKToInitialStatus();
            else
                DesktopLogger.WriteLine("System shutdown, don't change OSK state");

            LogMetrics_AppStatus(Metrics.AppStatusState.SHUTDOWN);
            NotifyTutorialWindow(Native.WM_CLOSE, IntPtr.Zero, IntPtr.Zero);

            if (mInitialized)
            {
                ResetAndCloseAllResources();
            }

            base.OnClosing(e);
            #region Unregister WinEventHook
            // Each hook is stopped and its field reset to zero or null, so a second pass skips it.
            if (IntPtr.Zero != _mouseHookID)
            {
                WinEventHook.UnhookWindowsHookEx(_mouseHookID);
                _mouseHookID = IntPtr.Zero;
            }

            if (wineventForegroundhook != null)
            {
                wineventForegroundhook.Stop();
                wineventForegroundhook = null;
            }

            if (wineventLocationhook != null)
            {
                wineventLocationhook.Stop();
                wineventLocationhook = null;
            }

            if (wineventScrollHook != null)
            {
                wineventScrollHook.Stop();
                wineventScrollHook = null;
            }

            if (wineventContentScrollHook != null)
            {
                wineventContentScrollHook.Stop();
                wineventContentScrollHook = null;
            }

            if (wineventMovehook != null)
            {
                wineventMovehook.Stop();
                wineventMovehook = null;
            }

            if (IntPtr.Zero != hMonitorOn)
            {
                Native.UnregisterPowerSettingNotification(hMonitorOn);
                hMonitorOn = IntPtr.Zero;
            }
            #endregion

            #region Unregister SystemEvents
            // Each SystemEvents handler is detached only if it was created, because SystemEvents
            // holds static references to its subscribers.
            if (displaySettingsChangedEventHandler != null)
                SystemEvents.DisplaySettingsChanged -= displaySettingsChangedEventHandler;

            if (suspendResumeEventHandler != null)
                SystemEvents.PowerModeChanged -= suspendResumeEventHandler;

            if (lockScreenEventHandler != null)
                SystemEvents.SessionSwitch -= lockScreenEventHandler;

            if (shutdownEventHandler != null)
                SystemEvents.SessionEnding -= shutdownEventHandler;
            #endregion

            #region Cleanup TouchMouseAdapter
            if (MouseTouchHelper != null)
            {
                MouseTouchHelper.ResetSystemCursor();
                MouseTouchHelper.CleanupTouchInjection();
            }
            #endregion

            #region CleanupAutomationEventHandler
            if (focusHandler != null)
                focusHandler = null;
            #endregion Automation Event Handling
            // Removes this window from the clipboard viewer chain; passing the next viewer lets
            // the chain be relinked around it.
            Native.ChangeClipboardChain(m_hWnd, _clipboardViewerNext);
        }

        /// <summary>
        /// If the stylus restart timer carries an int Tag, that value becomes the application's
        /// exit code; otherwise the default shutdown is used.
        /// </summary>
        protected override void OnClosed(EventArgs e)
        {
            base.OnClosed(e);
            DesktopLogger.Flush();
            if (wpfStylusRestartTimer != null && wpfStylusRestartTimer.Tag != null && wpfStylusRestartTimer.Tag is int)
            {
                System.Windows.Application.Current.Shutdown((int)wpfStylusRestartTimer.Tag);
            }
            else
            {
                System.Windows.Application.Current.Shutdown();
            }
        }

        
        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);

            // WndProc is hooked here, the earliest point where the window's HwndSource exists.
            HwndSource source = PresentationSource.FromVisual(this) as HwndSource;
            source.AddHook(new HwndSourceHook(WndProc));
            // The constructor's hooks and owners need the handle before Window_Loaded runs.
            m_hWnd = source.Handle;

            bool hoverEnabled = false;
            try
            {
                // Any failure reading the setting is treated as hover disabled.
                hoverEnabled = SettingsManager.Instance.Get<bool>(SettingsKey.HoverEnabled, SettingsLocation.System);
            }
            catch { }
            if (hoverEnabled)
            {

                // A zero return means registration failed, so global hover stays off; on success
                // the hover-in-range state starts as false.
                if (Native.RegisterForPenEventsNotification(source.Handle) == 0)
                {
                    m_globalHoverEnabled = false;
                }
                else
                {
                    m_globalHoverEnabled = true;
                    peneventlib_hover_inrange = false;
                }
                
            }

        }

        /// <summary>
        /// Builds a 5 ms fade to opacity 0. FillBehavior.Stop makes the property return to its base
        /// value after the animation, so the element does not stay transparent unless opacity is
        /// set separately.
        /// </summary>
        private void InitializeCanvasHider()
        {
            OpacityPropertyPath = new PropertyPath(UIElement.OpacityProperty);

            opacityAnimation = new DoubleAnimation();
            opacityAnimation.To = 0.0d;
            opacityAnimation.Duration = new Duration(TimeSpan.FromMilliseconds(5d));
            opacityAnimation.AutoReverse = false;
            opacityAnimation.FillBehavior = FillBehavior.Stop;
        }

        private void WASettings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            var settings = WASettings.getInstance();

            if (e.PropertyName == SettingsKey.TouchMode.ToString())
            {
                TouchMode oldTouchMode = m_touchMode;
                m_touchMode = WASettings.getInstance().TouchMode;

                // With global hover, touch reports are dropped when leaving finger mode and
                // requested when entering it. A change from FINGER to FINGER unsubscribes and then
                // resubscribes.
                if (m_globalHoverEnabled)
                {
                    if (oldTouchMode == TouchMode.FINGER)
                    {
                        Native.SubscribeToTouchReports(false);
                    }
                    if (m_touchMode == TouchMode.FINGER)
                    {
                        Native.SubscribeToTouchReports(true);
                    }
                }
                if (ocrBubble != null)
                {
                    ocrBubble.TouchMode = m_touchMode;
                }
            }
            else if (e.PropertyName == SettingsKey.IndicatorFingerLifeDelay.ToString())
            {
                mIndicatorHideTimer.Interval = TimeSpan.FromMilliseconds(settings.TimeDelayHideIndicatorsAfterTapToShow);
            }
            else if (e.PropertyName == SettingsKey.CommandGestureDisambiguationMode.ToString())
            {
                mCommandGestureDisambiguationMode = settings.CommandGestureDisambiguationMode;
            }
            else if (e.PropertyName == "WriteableIndicatorCondition")
            {
                mWriteableIndicatorCondition = settings.WriteableIndicatorCondition;
            }

        }

        #region User Gestures

        /// <summary>
        /// The pen menu is moved only when the adjusted coordinates differ from the requested ones;
        /// UpdateLayout runs either way.
        /// </summary>
        private void MovePenMenuWindowIfOffscreen(double xCoordinate, double yCoordinate)
        {
            if (mPenMenuWindow != null)
            {
                double newLeft = AdjustPenMenuLeftForApplicationWindow(xCoordinate);
                double newTop = AdjustPenMenuTopForApplicationWindow(yCoordinate);

                if (newLeft != xCoordinate || newTop != yCoordinate)
                {
                    mPenMenuWindow.Left = newLeft;
                    mPenMenuWindow.Top = newTop;
                }
                mPenMenuWindow.UpdateLayout();
            }
        }
        #endregion

        #region Mouse Touch Adapter

        private void MouseTouchHelper_ActionFinished(Keys key_to_insert, string text_to_insert)
        {
            // A key takes priority over text, and when neither is given, the pending edit bubble
            // is built instead.
            if (key_to_insert != Keys.None)
            {
                // bug 30142
                if (!VersionUtility.Instance.IsMachineSomeVersionOfWindows8())
                {
                    System.Threading.Thread.Sleep(60);
                    SendKeyInput.KeyPress(key_to_insert, true);
                }
                else
                {
                    // bug 30210
                    SendKeyInput.KeyPress(key_to_insert, false);
                }
            }
            else if (!string.IsNullOrEmpty(text_to_insert))
            {
                sendText(text_to_insert, false, Metrics.InsertTextType.Command);
            }
            else
            {
                if (isNeedToBuildEditBubble && _editBubble != null)
                {
                    // The flag is cleared first so a later finished action does not redraw the
                    // same bubble.
                    this.isNeedToBuildEditBubble = false;
                    _editBubble.Draw();
                    _isEditBubbleVisible = true;
                    if (ocrBubble != null)
                    {
                        ocrBubble.Clear();
                        // Horizontal places the preview 5 inside the bubble's top-left corner.
                        // Otherwise it sits 5 above the bottom edge: with top 100, height 200 and
                        // preview height 40, its top is 100 + 200 - 45 = 255.
                        if (ocrBubble.Orientation == com.evritra.OCRPreviewControl.Orientation.Horizontal)
                        {
                            ocrBubble.UpdatePosition(_editBubble.Left + 5d,
                                                     _editBubble.Top + 5d);
                        }
                        else
                        {
                            ocrBubble.UpdatePosition(_editBubble.Left + 5d,
                                                     _editBubble.Top + _editBubble.Height -
                                                     (ocrBubble.Height + 5d));
                        }

                        ocrBubble.DrawBubbleOutlay();
                        UpdateOCRBubble();
                        // Ten is added for 5 of margin on each side. A wider preview widens the
                        // edit bubble; a narrower one is centered, so left 100, bubble width 300
                        // and preview width 200 give 150.
                        var ocrBubbleWidth = ocrBubble.Width + 10d;
                        if (ocrBubbleWidth > _editBubble.Width)
                        {
                            _editBubble.Width = ocrBubbleWidth;
                        }
                        else
                        {
                            ocrBubble.Left = _editBubble.Left + (_editBubble.Width - ocrBubble.Width) / 2.0d;
                        }
                    }
                    SIndicatorHidden("mouse touch action finished, Edit bubble is true");
                }
            }
        }

        #endregion

        /// <summary>
        /// On session lock, open overlays are hidden or closed. When annotation is on,
        /// showingAnnotationCanvasOnLock records that the onion skin was minimized because of the
        /// lock.
        /// </summary>
        private void HideWindowsOnLock()
        {

            if (OnBoardingManager.IsRunning)
            {
                OnBoardingManager.Hide();
            }
            if (isAnnotationEnabled)
            {
                showingAnnotationCanvasOnLock = true;
                MinimizeOnionSkin();
            }

            if (mPenMenuWindow != null)
            {
                mPenMenuWindow._penMenu.CloseAllFlyouts();
                // With the onion skin enabled, the pen menu's flyouts are closed but the menu
                // itself stays.
                if (!isOnionSkinEnabled())
                    HidePenMenuWindow(false);
            }

            // The tutorial prompt is closed only when its recorded response is Cancel.
            if (MessageBoxResult.Cancel == tutorialResponse && mTutorialPrompt != null)
            {
                mTutorialPrompt.Close();
                mTutorialPrompt = null;
            }

            if (mSettingsWindow != null && mSettingsWindow.IsVisible)
            {
                mSettingsWindow.HideSettings(true);
            }


            // The dialog is closed, but the field is not set to null.
            if (saveConfirmationDialog != null)
            {
                saveConfirmationDialog.Close();
            }
        }
    }
}
