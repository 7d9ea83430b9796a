using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using com.evritra.OCRPreviewControl;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using Microsoft.Win32;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// The OCR bubble and its resets, the page controller's results, the window messages and system
    /// events MainWindow registers for, the settings window's callbacks and the input styles.
    /// </summary>
    public partial class MainWindow
    {
        private const int WM_INPUT = 0x00FF;
        private const int WM_POINTERUPDATE = 0x0245;
        private const int WM_POINTERDOWN = 0x0246;
        private const int WM_POINTERUP = 0x0247;
        private const int WM_POINTERCAPTURECHANGED = 0x024C;
        private const int WM_POWERBROADCAST = 0x0218;
        private const int PBT_POWERSETTINGCHANGE = 0x8013;
        private const int WM_DRAWCLIPBOARD = 0x0308;
        private const int WM_CHANGECBCHAIN = 0x030D;
        private const int WM_SHOWMAINWINDOW = 1124;
        private const int WM_TUTORIAL_HANDED = 2029;
        private const int WM_TUTORIAL_SHOWTIMES = 2030;
        private const int WM_TUTORIAL_PENMODE = 2031;
        private const int WM_TUTORIAL_FINGERMODE = 2032;

        /// <summary>
        /// True while indicators are drawn over the target's fields (App does not update then).
        /// </summary>
        public bool IndicatorsVisible
        {
            get { return _indicatorsVisible; }
        }

        /// <summary>
        /// How the OCR bubble stood when its words were inserted, for the insert metrics.
        /// </summary>
        private Metrics.BubbleStatus BubbleStatus
        {
            get
            {
                if (ocrBubble == null || !enableOCRPreview)
                    return Metrics.BubbleStatus.Disabled;
                return ocrBubble.IsVisible ? Metrics.BubbleStatus.Visible : Metrics.BubbleStatus.Hidden;
            }
        }

        /// <summary>
        /// The folder notes are saved to, shown in the settings window.
        /// </summary>
        private string CurrentBackupFileFolder
        {
            get { return OnionSkinWindow.GetSaveLocationFromSettings(); }
        }

        /// <summary>
        /// The pen menu the onboarding tips point at (null while the user opted out of it).
        /// </summary>
        private FrameworkElement penmenuControl
        {
            get { return mPenMenuWindow != null ? mPenMenuWindow._penMenu : null; }
        }

        #region OCR bubble

        /// <summary>
        /// Creates the bubble with the preview settings just loaded, and hands the text inserter to
        /// the shared TextInsertionController.
        /// </summary>
        private void InitOCRBubble()
        {
            ocrBubble = new OCRBubbleControl();
            ocrBubble.TextCommand += ocrBubble_TextCommand;
            ocrBubble.ImageCommand += ocrBubble_ImageCommand;
            ocrBubble.PointerEnter += ocrBubble_PointerEnter;
            ocrBubble.PointerLeave += ocrBubble_PointerLeave;
            ocrBubble.MaxWordsViewedInPreview = maxWordsViewedInPreview;
            ocrBubble.ShouldBeOnTop = ocrPreviewOpenMode == "above";
            ocrBubble.TouchMode = m_touchMode;
            ocrBubble.IsOCRPreviewEnabled = enableOCRPreview;

            TextInsertionController.Instance.Inserter = (numWords, reason, finalChar) => InsertRecognizedText(numWords, (Metrics.InsertType)reason, (Metrics.InsertTextType)finalChar);
        }

        /// <summary>
        /// Shows the newest line of the page in the bubble (or that it is a drawing).
        /// </summary>
        private void UpdateOCRBubble()
        {
            if (ocrBubble == null || m_pageController == null)
                return;

            TextLine line = m_pageController.GetAllNodes().OfType<TextLine>().OrderBy(l => l.GetTimeStamp()).LastOrDefault();
            if (line == null)
                return;
            try
            {
                if (m_isDrawing)
                    ocrBubble.IndicateDrawingInProgress(line);
                else
                    ocrBubble.UpdateItemsUsingLine(line, enableOCRPreview, _textEndsWithQuote);
            }
            catch (InvalidOperationException ex)
            {
                // The page changed the line meanwhile; the next update shows it.
                DesktopLogger.WriteLine("UpdateOCRBubble: ", ex);
            }
        }

        private void ocrBubble_TextCommand(object sender, EventArgs e)
        {
            ocrBubble_TextCommand(Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace);
        }

        private void ocrBubble_ImageCommand(object sender, EventArgs e)
        {
            ocrBubble_ImageCommand(Metrics.InsertTextType.TryAlignTextToInkExactWithWhitespace);
        }

        /// <summary>
        /// Types the recognised text of the page into the target, followed by finalChar's key.
        /// </summary>
        private void ocrBubble_TextCommand(Metrics.InsertTextType finalChar)
        {
            int numWords = (ocrBubble == null) ? 0 : ocrBubble.BubbleWordCount;
            PushOCRWordToTypeset(numWords, Metrics.InsertType.OCR, finalChar);
        }

        /// <summary>
        /// Pastes the page's ink into the target as an image.
        /// </summary>
        private void ocrBubble_ImageCommand(Metrics.InsertTextType finalChar)
        {
            int numWords = (ocrBubble == null) ? 0 : ocrBubble.BubbleWordCount;
            PushOCRWordToTypeset(numWords, Metrics.InsertType.Ink, finalChar);
        }

        /// <summary>
        /// While the pointer is over the bubble or the settings window, the ink is not converted.
        /// </summary>
        private void ocrBubble_PointerEnter(object sender, EventArgs e)
        {
            TimerManager.StopTimer(finalTextConvertTimer);
        }

        private void ocrBubble_PointerLeave(object sender, EventArgs e)
        {
            if (m_pageController != null && !m_pageController.IsPageEmpty())
                RefreshTextConvertTimeout(_lastActiveWriteableIndicator);
        }

        /// <summary>
        /// Restarts the final text conversion timer with the input's timeout (pen, or finger in the
        /// other modes): the short one while the browser's address bar has focus, the normal one
        /// otherwise. Nothing is converted while the settings menu holds the indicators.
        /// </summary>
        private void RefreshTextConvertTimeout(WriteableIndicator activeIndicator)
        {
            if (finalTextConvertTimer == null || _freezeIndicatorOnSettingsMenu)
                return;

            bool pen = m_touchMode == TouchMode.PEN;
            int timeout = _browserAddressBarHasFocus ? (pen ? mTextConvertTimeoutShortPen : mTextConvertTimeoutShortFinger)
                                                     : (pen ? mTextConvertTimeoutNormalPen : mTextConvertTimeoutNormalFinger);
            finalTextConvertTimer.Interval = TimeSpan.FromMilliseconds(timeout);
            TimerManager.RefreshTimer(finalTextConvertTimer);
        }

        /// <summary>
        /// hide: also hides a bubble that shows a drawing.
        /// </summary>
        private void ResetOCRBubble(bool hide)
        {
            if (ocrBubble != null)
            {
                ocrBubble.Clear();
                if (hide)
                    ocrBubble.Hide();
            }
        }

        private void ResetEditBubble()
        {
            if (_editBubble != null)
            {
                _editBubble.Destroy();
                _editBubble = null;
            }
            _editBubbleStretcher = null;
            _isEditBubbleVisible = false;
            _editBubbleIsCoveringWI = false;
            isNeedToBuildEditBubble = false;
        }

        private void ResetOCRBubbleAndEditBubble(string callerName = "")
        {
            ResetOCRBubble(true);
            ResetEditBubble();
        }

        /// <summary>
        /// Ink is read as writing again (recognition on); the note canvas stays in drawing mode.
        /// </summary>
        private void ResetDrawingMode()
        {
            if (isOnionSkinEnabled())
                return;

            m_isDrawing = false;
            try
            {
                com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = true;
            }
            catch
            {
            }
            if (ocrBubble != null)
                ocrBubble.IsDrawingInProgress = false;
        }

        /// <summary>
        /// Ends the writing: the page's ink, sent or dropped, is cleared (PageCleared then resets the
        /// bubbles), the conversion timer stopped and the canvas ready for the next ink. Notes on
        /// the note canvas are kept; an empty page is left as it is, so that the edit bubble a
        /// lasso or chevron just set up is not reset before it is drawn. The next ink is typed again
        /// (a command stops mSendText only for itself: no recognition arrives after it here).
        /// </summary>
        private void resetAll()
        {
            mSendText = true;
            TimerManager.StopTimer(finalTextConvertTimer);
            if (m_pageController != null && !isOnionSkinEnabled() && !m_pageController.IsPageEmpty())
                m_pageController.ClearPage();
            ShowCanvas();
        }

        /// <summary>
        /// Closes the settings menu, drops the writing and its bubbles, and with hideCanvas hides the
        /// ink canvas (outside note taking). The settings menu stays while it is the active window:
        /// the rebuild that its own coming to the front starts must not close it.
        /// </summary>
        private void ResetAndHideAll(string callerName, bool hideCanvas)
        {
            if (mSettingsWindow != null && mSettingsWindow.IsVisible && !mSettingsWindow.IsActive)
                mSettingsWindow.HideSettings(false);
            resetAll();
            ResetOCRBubbleAndEditBubble(callerName);
            if (hideCanvas && m_inkCanvas != null && !isOnionSkinEnabled())
                m_inkCanvas.Visibility = Visibility.Hidden;
        }

        /// <summary>
        /// Shows the ink canvas again (after input went through to the window below, a reset, or the
        /// pen coming near), unless WRITEit is disabled from the tray.
        /// </summary>
        private void ShowCanvas()
        {
            if (m_inkCanvas != null && !DisabledInTray)
                m_inkCanvas.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Brings the overlay back over the other windows with its canvas: when a second start of
        /// WRITEit asks for it, and before recognised text goes out while the note canvas is up.
        /// </summary>
        private void Ressurect()
        {
            Native.SetOwningWindowTopmost(m_hWnd, Native.HWND_TOPMOST, hWndHiddenOwner, 0, 0, 0, 0);
            ShowCanvas();
        }

        /// <summary>
        /// Stops the timers, takes down the indicators and the windows WRITEit opened, and the tray
        /// icon. The note canvas is left to the application's shutdown (it asks to save).
        /// </summary>
        private void ResetAndCloseAllResources()
        {
            foreach (DispatcherTimer timer in new[] { focuschangeTimer, callbackRebuildTimer, hideIndicatorTimer, finalTextConvertTimer, penmenuTimer,
                                                      reshowUITimer, mCommandProcessingDelayTimer, mIndicatorHideTimer, NodeRemoveTimer, SystemEvents_DisplaySettingsTimer })
            {
                TimerManager.StopTimer(timer);
            }
            DestroyAllIndicators();
            foreach (Window window in new Window[] { ocrBubble, mPenMenuWindow, mSettingsWindow, mAboutWindow, mPasswordNotificationWindow, mSaveNotificationWindow })
            {
                if (window != null)
                    window.Close();
            }
            ClearLayout();
            CleanupTrayIcon();
            TrayIcon.Visible = false;
        }

        #endregion

        #region Page controller results

        private void m_pageController_OnNewCommandRecognized(InkGesturePacket gesturePacket)
        {
            DesktopLogger.WriteLine("processing command gesture " + gesturePacket.GestureType);
            HandleCommand(gesturePacket);
        }

        private void m_pageController_OnNewTextRecognized(List<InkWord> inkwordlist)
        {
            ConvertText(inkwordlist);
        }

        #endregion

        #region Settings window callbacks

        private void SettingsHasBeenUpdated()
        {
            // Everything that reads settings (this window's values, WASettings) takes them again.
            SettingsManager.Instance.Reload();
        }

        private void SettingsAttachToWordsEnabled(bool enabled)
        {
            DesktopLogger.WriteLine("Settings: attach to words " + (enabled ? "on" : "off"));
        }

        private void SettingsDisplayInkingInPendingText(bool enabled)
        {
            DesktopLogger.WriteLine("Settings: inking in pending text " + (enabled ? "on" : "off"));
        }

        private bool IsSettingsWindowShown()
        {
            return mSettingsWindow != null && mSettingsWindow.IsVisible;
        }

        private bool IsAboutWindowShown()
        {
            return mAboutWindow != null && mAboutWindow.IsVisible;
        }

        /// <summary>
        /// A minimized settings window is hidden instead, so that the tray, the pen menu and the note
        /// toolbar show it again.
        /// </summary>
        private void SubscribeToWindowStateChangeEvents(Window window)
        {
            window.StateChanged -= SettingsWindow_StateChanged;
            window.StateChanged += SettingsWindow_StateChanged;
        }

        private void SettingsWindow_StateChanged(object sender, EventArgs e)
        {
            SettingsWindowMenu window = sender as SettingsWindowMenu;
            if (window != null && window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
                window.HideSettings(true);
            }
        }

        private void SetSettingsWindowFocus()
        {
            if (mSettingsWindow != null && mSettingsWindow.IsVisible)
            {
                mSettingsWindow.Activate();
                mSettingsWindow.Focus();
            }
        }

        #endregion

        #region Tutorial and processes

        /// <summary>
        /// Starts a program with no console window; waitForExit waits for it to end (explorer hands a
        /// link or folder on and ends).
        /// </summary>
        public static void StartWithoutWindow(string fileName, string arguments, bool waitForExit = true)
        {
            try
            {
                using (Process process = Process.Start(new ProcessStartInfo(fileName, arguments) { UseShellExecute = false, CreateNoWindow = true }))
                {
                    if (waitForExit && process != null)
                        process.WaitForExit();
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("StartWithoutWindow " + fileName + " " + arguments + ": ", ex);
            }
        }

        /// <summary>
        /// The first start of the tutorial stores a show count of 1 (WriteITIntance): the tutorial
        /// then offers "do not show again" unticked, and enabling WRITEit shows it again until the
        /// user ticks it (-1, message 2030).
        /// </summary>
        private void Tutorial_SetFirstRun()
        {
            int showTimes;
            if (!SettingsManager.Instance.TryGet(SettingsKey.WriteITIntance, out showTimes, SettingsLocation.User))
                SettingsManager.Instance.Set(SettingsKey.WriteITIntance, 1, SettingsLocation.User);
        }

        private void StartShowTutorial(bool logMetric)
        {
            if (logMetric)
                LogMetrics_Object(Metrics.ObjectName.TutorialLaunch);
            ShowTutorial();
        }

        #endregion

        #region Input styles and devices

        /// <summary>
        /// Merges the pen or the finger style (sizes for the input) into the application's resources,
        /// in place of the other.
        /// </summary>
        public static void ChangeStyleForInputMode(TouchMode touchMode)
        {
            Uri style = touchMode == TouchMode.PEN ? uriPenModeStyle : uriFingerModeStyle;
            var dictionaries = Application.Current.Resources.MergedDictionaries;
            foreach (ResourceDictionary dictionary in dictionaries.Where(d => uriPenModeStyle.Equals(d.Source) || uriFingerModeStyle.Equals(d.Source)).ToList())
            {
                dictionaries.Remove(dictionary);
            }
            dictionaries.Add(new ResourceDictionary { Source = style });
        }

        /// <summary>
        /// Takes WPF's tablet devices away (the stylus logic's OnTabletRemoved, as Microsoft describes
        /// it), so that pen and touch come as mouse input.
        /// </summary>
        private void DisableWPFTabletSupport()
        {
            TabletDeviceCollection devices = Tablet.TabletDevices;
            if (devices.Count == 0)
                return;

            object stylusLogic = typeof(InputManager).InvokeMember("StylusLogic", BindingFlags.GetProperty | BindingFlags.Instance | BindingFlags.NonPublic, null, InputManager.Current, null);
            if (stylusLogic == null)
                return;
            while (devices.Count > 0)
            {
                stylusLogic.GetType().InvokeMember("OnTabletRemoved", BindingFlags.InvokeMethod | BindingFlags.Instance | BindingFlags.NonPublic, null, stylusLogic, new object[] { (uint)0 });
            }
        }

        /// <summary>
        /// Closes the on-screen keyboard and stops its service, shown or not; a shown one's rect is
        /// forgotten.
        /// </summary>
        private void StopAndCloseOSKInAnyCase(bool oskIsVisible)
        {
            Native.CloseOSK();
            OSKHandler.getInstance().DisableOSKIfRunning();
            if (oskIsVisible)
                _oskRect = new Rect(0, 0, 0, 0);
        }

        /// <summary>
        /// A Tag that holds an exit code (the ink check failed) closes WRITEit, to start again with it.
        /// </summary>
        private void wpfStylusRestartTimer_Tick(object sender, EventArgs e)
        {
            if (wpfStylusRestartTimer.Tag is int)
            {
                TimerManager.StopTimer(wpfStylusRestartTimer);
                Close();
            }
        }

        private void RedrawWindow(Window window, double width, double height, double left, double top)
        {
            if (window == null)
                return;
            window.Width = width;
            window.Height = height;
            if (!double.IsNaN(left))
                window.Left = left;
            if (!double.IsNaN(top))
                window.Top = top;
        }

        private void RedrawCanvas(FrameworkElement canvas, double left, double top, double width, double height)
        {
            if (canvas == null)
                return;
            canvas.Width = width;
            canvas.Height = height;
            Canvas.SetLeft(canvas, double.IsNaN(left) ? 0 : left);
            Canvas.SetTop(canvas, double.IsNaN(top) ? 0 : top);
        }

        #endregion

        #region Window messages and system events

        /// <summary>
        /// The tutorial's choices (2029 hand, 1 right; 2030 its show count, -1 never; 2031 pen; 2032
        /// finger), App's 1124 (a second start), the clipboard chain, the monitor coming on, and the
        /// pen's and touch screen's reports.
        /// </summary>
        private IntPtr WndProc(IntPtr hwnd, int msg, IntPtr wParam, IntPtr lParam, ref bool handled)
        {
            switch (msg)
            {
                case WM_TUTORIAL_HANDED:
                    // The hand chooses the auto-convert delays (AutoConvertTimeDelaySetting for the
                    // left, _RightHand for the right); the input mode stays.
                    AutoConvertTimeDelayValues.Instance.Refresh((wParam.ToInt32() == 1) ? m_touchMode : TouchMode.LeftHand);
                    handled = true;
                    break;
                case WM_TUTORIAL_SHOWTIMES:
                    SettingsManager.Instance.Set(SettingsKey.WriteITIntance, wParam.ToInt32(), SettingsLocation.User);
                    handled = true;
                    break;
                case WM_TUTORIAL_PENMODE:
                case WM_TUTORIAL_FINGERMODE:
                    WASettings.getInstance().TouchMode = (msg == WM_TUTORIAL_PENMODE) ? TouchMode.PEN : TouchMode.FINGER;
                    ChangeStyleForInputMode(m_touchMode);
                    handled = true;
                    break;
                case WM_SHOWMAINWINDOW:
                    Ressurect();
                    handled = true;
                    break;
                case WM_DRAWCLIPBOARD:
                    Native.SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                    break;
                case WM_CHANGECBCHAIN:
                    if (wParam == _clipboardViewerNext)
                        _clipboardViewerNext = lParam;
                    else if (_clipboardViewerNext != IntPtr.Zero)
                        Native.SendMessage(_clipboardViewerNext, msg, wParam, lParam);
                    handled = true;
                    break;
                case WM_POWERBROADCAST:
                    // POWERBROADCAST_SETTING: the setting's GUID, the data's length, the data (monitor on: not 0).
                    if (wParam.ToInt32() == PBT_POWERSETTINGCHANGE && GUID_MONITOR_POWER_ON.Equals(Marshal.PtrToStructure(lParam, typeof(Guid)))
                        && Marshal.ReadInt32(lParam, 20) != 0 && focuschangeTimer != null)
                    {
                        focuschangeTimer.Tag = RebuildAction.UnlockWorkstation;
                        TimerManager.RefreshTimer(focuschangeTimer);
                    }
                    break;
                case WM_POINTERDOWN:
                case WM_POINTERUPDATE:
                case WM_POINTERUP:
                    handled = mInitialized && OnPointer(msg, (uint)(wParam.ToInt64() & 0xFFFF));
                    break;
                case WM_POINTERCAPTURECHANGED:
                    // A contact whose lift goes to another window: its stroke ends where it was.
                    uint lostPointerId = (uint)(wParam.ToInt64() & 0xFFFF);
                    if (lostPointerId == m_writingPointerId)
                        m_writingPointerId = uint.MaxValue;
                    if (m_inkCanvas != null)
                        m_inkCanvas.PointerLost((int)lostPointerId);
                    break;
                case WM_INPUT:
                    bool inRange, tipDown;
                    int contacts;
                    if (mInitialized && Native.ReadDigitizerReport(lParam, out inRange, out tipDown, out contacts))
                        OnDigitizerReport(inRange || tipDown, tipDown, contacts);
                    break;
            }
            return IntPtr.Zero;
        }

        /// <summary>
        /// Pen and finger contacts come as pointer messages (WPF's tablet support is off): the canvas
        /// takes each one with its source, eraser end and barrel button. The first contact going down
        /// picks the field under it and tells MouseTouchHelper whether a finger taps, and its writing
        /// stretches the edit bubble. The mouse, hovering, and contacts that go down while the canvas
        /// is not shown go on as mouse input.
        /// </summary>
        private bool OnPointer(int msg, uint pointerId)
        {
            bool pen, inContact, inverted, button;
            System.Windows.Point location;
            double pressure;
            if (m_inkCanvas == null || (msg == WM_POINTERDOWN && !m_inkCanvas.IsVisible)
                || !Native.ReadPointer(pointerId, out pen, out location, out inContact, out inverted, out button, out pressure)
                || (msg == WM_POINTERUPDATE && !inContact))
                return false;

            ScalingHelper scaling = ScalingHelper.getInstance();
            LinearInterpolation.Point point = new LinearInterpolation.Point { X = scaling.DPIValueConvert(location.X), Y = scaling.DPIValueConvert(location.Y) };
            MotionEvent.ActionType action = (msg == WM_POINTERDOWN) ? MotionEvent.ActionType.Down : (msg == WM_POINTERUP) ? MotionEvent.ActionType.Up : MotionEvent.ActionType.Move;
            if (action == MotionEvent.ActionType.Down && m_writingPointerId == uint.MaxValue)
            {
                m_writingPointerId = pointerId;
                MouseTouchHelper.PointerWentDown(!pen);
                TouchDownActiveWriteableIndicatorEnablement(point);
            }
            if (pointerId == m_writingPointerId)
            {
                if (action == MotionEvent.ActionType.Up)
                    m_writingPointerId = uint.MaxValue;
                else
                    StretchEditBubble(point);
            }
            m_inkCanvas.PointerInput((int)pointerId, !pen, action, inverted, button, location, pressure, Environment.TickCount);
            return true;
        }

        /// <summary>
        /// A pen coming into range (the canvas takes its ink) or leaving it shows or hides the
        /// indicators. The global gesture detector sees the contacts' taps.
        /// </summary>
        private void OnDigitizerReport(bool inRange, bool tipDown, int contacts)
        {
            System.Windows.Point position = GetCursorPosition();

            if (inRange != peneventlib_hover_inrange)
            {
                peneventlib_hover_inrange = inRange;
                if (inRange)
                    ShowCanvas();
                HoverLeaveStatsChange();
            }
            if (tipDown || mPenTipIsDown)
            {
                MotionEvent.ActionType action = !mPenTipIsDown ? MotionEvent.ActionType.Down : tipDown ? MotionEvent.ActionType.Move : MotionEvent.ActionType.Up;
                if (mGlobalGestureDetector != null)
                    mGlobalGestureDetector.onTouchEvent(new MotionEvent(action, position.X, position.Y, Environment.TickCount, contacts));
            }
            mPenTipIsDown = tipDown;
        }

        /// <summary>
        /// The cursor (which follows the pen or finger) in this window's units.
        /// </summary>
        private System.Windows.Point GetCursorPosition()
        {
            ScalingHelper scaling = ScalingHelper.getInstance();
            System.Drawing.Point cursor = System.Windows.Forms.Cursor.Position;
            return new System.Windows.Point(scaling.DPIValueConvert(cursor.X), scaling.DPIValueConvert(cursor.Y));
        }

        private void SystemEvents_SessionEnding(object sender, SessionEndingEventArgs e)
        {
            SystemShutdown = true;
        }

        /// <summary>
        /// Locking hides WRITEit's windows and stops the window events; unlocking brings back the note
        /// canvas that was up and rebuilds the indicators.
        /// </summary>
        private void SystemEvents_SessionSwitch(object sender, SessionSwitchEventArgs e)
        {
            if (e.Reason == SessionSwitchReason.SessionLock)
            {
                isSessionLocked = true;
                HideWindowsOnLock();
            }
            else if (e.Reason == SessionSwitchReason.SessionUnlock)
            {
                isSessionLocked = false;
                if (showingAnnotationCanvasOnLock)
                {
                    showingAnnotationCanvasOnLock = false;
                    OnionSkin_Start(false, true);
                }
                focuschangeTimer.Tag = RebuildAction.UnlockWorkstation;
                TimerManager.RefreshTimer(focuschangeTimer);
            }
        }

        private void SystemEvents_SuspendResume(object sender, PowerModeChangedEventArgs e)
        {
            if (e.Mode == PowerModes.Suspend)
            {
                HideWindowsOnLock();
            }
            else if (e.Mode == PowerModes.Resume)
            {
                DisplaySettings_Refresh();
            }
        }

        /// <summary>
        /// A burst of display changes (rotation, resolution, monitors) is handled once, half a second
        /// after the last.
        /// </summary>
        private void SystemEvents_DisplaySettingsChanged(object sender, EventArgs e)
        {
            Dispatcher.BeginInvoke(new Action(() =>
            {
                if (SystemEvents_DisplaySettingsTimer == null)
                {
                    SystemEvents_DisplaySettingsTimer = new DispatcherTimer { Interval = TimeSpan.FromMilliseconds(500) };
                    SystemEvents_DisplaySettingsTimer.Tick += delegate
                    {
                        TimerManager.StopTimer(SystemEvents_DisplaySettingsTimer);
                        DisplaySettings_Refresh();
                    };
                }
                TimerManager.RefreshTimer(SystemEvents_DisplaySettingsTimer);
            }));
        }

        /// <summary>
        /// Takes the screen's size and scaling again, sizes the overlay (and note canvas) to it, and
        /// rebuilds the indicators.
        /// </summary>
        private void DisplaySettings_Refresh()
        {
            double width = SystemParameters.PrimaryScreenWidth, height = SystemParameters.PrimaryScreenHeight;
            ScalingHelper.getInstance().RefreshFactors(new Rect(0, 0, width, height));
            SwitchCanvasDimensionsBasedOnLandscape(width, height, isOnionSkinEnabled());
            if (focuschangeTimer != null)
            {
                focuschangeTimer.Tag = RebuildAction.ChangedOrientation;
                TimerManager.RefreshTimer(focuschangeTimer);
            }
        }

        #endregion
    }
}
