using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Ink;
using System.Windows.Input;
using com.evritra.rallazo.pil.controller_engine;
using System.Windows.Media.Imaging;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Windows.Forms;
using com.evritra.utilities;
using com.evritra.writeanywhere.Core;
using Taskbar = com.evritra.writeanywhere.Core.Native.Taskbar;
using TaskbarPosition = com.evritra.writeanywhere.Core.Native.TaskbarPosition;
using com.evritra.writeanywhere.view;
using System.Web;
using System.Windows.Threading;
using System.Windows.Automation;
using System.Threading.Tasks;
using com.evritra.writeanywhere.dravavel;
using Utility = com.evritra.utilities.Utility;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows;
using PIL = com.evritra.rallazo.pil;
using CertificateValidation = Evritra.CertificateValidation;
using Evritra.CertificateValidation;
using Accessibility;
using System.Windows.Documents;


/*
 * On issue of top-left corners of the maximized/trimmed windows, for Full-screen Processes SHGetPropertyStoreForWindow/Native
 * always returns the maximised rect for the foreground window. We are working around this by bypassing the isfullscreen
 * property set on WriteableIndicators and by pursuing comparison of foreground win rect and work area rect. This is also helping us
 * not draw lenovostart/all apps background indicators which would visually be done for trimmed-down windows otherwise.  
 */

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : System.Windows.Window, PageUpdateObserver
    {
        #region Rotation
        private void SwitchCanvasDimensionsBasedOnLandscape(double width, double height, bool annotationMode = false)
        {
            Width = width;
            Height = height;
            double newAnnotationW = width;
            double newAnnotationH = height;
            if (!(annotationMode || isOnionSkinEnabled()))
            {
                // For non-annotation mode, just remain full screen.
                // Adjust anntations as per the current size of the screen.
                CanvasHolder.Width = Width;
                CanvasHolder.Height = Height;
            }
            else
            {
                // For annotation mode, maximise the canvas
                TaskbarPosition pos = new Taskbar().Position;
                Taskbar taskbar = new Taskbar();
                double TBWidth = ScalingHelper.getInstance().DPIValueConvert(taskbar.Size.Width);
                double TBHeight = ScalingHelper.getInstance().DPIValueConvert(taskbar.Size.Height);
                double windowLeft = 0;
                double windowTop = 0;
                double canvasTop = Double.NaN;
                double canvasLeft = Double.NaN;
                double annotationHolderW = width;
                double annotationHolderH = height;
                if (!taskbar.AutoHide)
                {
                    switch (pos)
                    {
                        case TaskbarPosition.Left:
                            canvasTop = 0;
                            canvasLeft = TBWidth;
                            newAnnotationW = width - TBWidth;
                            break;
                        case TaskbarPosition.Right:
                            canvasLeft = 0;
                            canvasTop = 0;
                            newAnnotationW = width - TBWidth;
                            break;
                        case TaskbarPosition.Top:
                            canvasLeft = 0;
                            canvasTop = TBHeight;
                            newAnnotationH = height - TBHeight;
                            break;
                        case TaskbarPosition.Bottom:
                            canvasLeft = 0;
                            canvasTop = 0;
                            newAnnotationH = height - TBHeight;
                            break;
                    }
                    _currentTaskbarPosition = pos;
                }

                RedrawWindow(this, annotationHolderW, annotationHolderH, windowLeft, windowTop);
                RedrawCanvas(CanvasHolder, canvasLeft, canvasTop, newAnnotationW, newAnnotationH);
                RedrawCanvas(m_inkCanvas, canvasLeft, canvasTop, newAnnotationW, newAnnotationH);
                RedrawWindow(mOnionSkinWindow, newAnnotationW, newAnnotationH, canvasLeft, canvasTop);

                this.Dispatcher.BeginInvoke(new Action(() =>
                {
                    ShowPenMenuOnRotateScreen();
                    
                        //If setting Panel is already Opened
                        if (mSettingsWindow != null && mSettingsWindow.IsVisible == true)
                        {
                            ShowSettingWindows(false);
                        }
                    
                }), DispatcherPriority.ApplicationIdle);
            }

            // This is to solve the bug in which the annotationholder in annotation mode gets deviated on rotation.
            // On Confirm publish, the annotations appear shifted.
            if (!(annotationMode || isOnionSkinEnabled()))
            {
                if (CanvasHolder != null && m_inkCanvas != null)
                {
                    Canvas.SetLeft(CanvasHolder, this.Left);
                    Canvas.SetTop(CanvasHolder, this.Top);
                    m_inkCanvas.Width = CanvasHolder.Width;
                    m_inkCanvas.Height = CanvasHolder.Height;
                    Canvas.SetLeft(m_inkCanvas, Left);
                    Canvas.SetTop(m_inkCanvas, Top);

                }
            }
            DesktopLogger.WriteLine(string.Format("AFTER: inkCW: {0}; inkCH: {1}; newAnnotationW: {2}; newAnnotationH: {3}", m_inkCanvas.Width, m_inkCanvas.Height, newAnnotationW, newAnnotationH));
        
            string canvasCoords = string.Format("L:{0}, T:{1}, W:{2}, H:{3}", Canvas.GetLeft(m_inkCanvas), Canvas.GetTop(m_inkCanvas), m_inkCanvas.Width, m_inkCanvas.Height);
            DesktopLogger.WriteLine("m_inkCanvas given coords: " + canvasCoords);
        }

        /// <summary>
        /// This method ensures that on screen rotation
        /// The pen menu is shown on correct location
        /// </summary>
        private void ShowPenMenuOnRotateScreen()
        {
            
            if (mPenMenuWindow != null)
            {
                ShowPenMenuOnShowOnionSkin(null, null);
            }
        }
        #endregion

        // informational
        // not the same as the other rects our framework uses
        public static readonly Rect ApplicationWindowRectangle = new Rect { Height = System.Windows.SystemParameters.PrimaryScreenHeight,
                                                                            Width = System.Windows.SystemParameters.PrimaryScreenWidth };
        private bool m_drawingUnderway = false;

        private ActionControlHelper.ActionFlags GetActionFlags(com.evritra.writeanywhere.Core.TargetWindow targetwindowelement)
        {
            ActionControlHelper.ActionFlags actionFlags = ActionControlHelper.ActionFlags.None;
            if (targetwindowelement != null)
            {
                if (targetwindowelement.IsWordpad)
                {
                    actionFlags |= ActionControlHelper.ActionFlags.Reverse;
                }
            }
            return actionFlags;
        }

        private void OnStructChanged(object sender, StructureChangedEventArgs e)
        {
            // we are trying to hook into layout changing as easily as possible, here...
        }

        private bool IsExcludedElement(AutomationElementWrapper wrappedElement)
        {
            try
            {
                return wrappedElement.AutomationId.Equals("writeanywhere") || wrappedElement.AutomationId.Equals("PasswordNotice") ||
                    wrappedElement.AutomationId.Equals("PasswordOptOut") ||
                    wrappedElement.AutomationId.Equals("EvritraIdUsername") || wrappedElement.AutomationId.Equals("EvritraIdPassword") ||
                    wrappedElement.AutomationId.Equals("settingsWindowMenu");
            }
            catch { return false; }

        }

        private void OnFocusChanged(object sender, AutomationFocusChangedEventArgs e)
        {
            AutomationElementWrapper wrappedElement = AutomationElementWrapper.FocusedElement;
            if (wrappedElement != null)
            {
                string focElementRect = wrappedElement.BoundingRectangle.ToString();
                // The string compares are trivial overhead, and they accomplishing a couple things at once, as to why they are here.

                // (1.) Yellow, OCR, Image, Settings, and OnionSkin share the same TopMost ordering as our target writeable indicators. They shouldn't cause focus changes however.
                //      One cannot expect any of these to disappear at the same time as a (Reroute/RRO) hover or thinking. I COULD always hide the activeWriteableIndicator, but that seems a different kind of flash.
                //
                // (2.) This also fixes a random occurrence in which a non-writeable field indicator gets drawn on mouse down (1st click on a field), 
                //      because somehow focusing on these toolbars focused the field behind them and resumed logic (note, this is the ONLY Element ID outside of *uiawritable we could get, and we get it consistently).
                //      These logic of these toolbars should not even be relevant to the current focus logic, and ignoring them here should not cause any problems.

                if (IsExcludedElement(wrappedElement))
                {
                    TimerManager.StopTimer(focuschangeTimer);// on kill process , bubble does not gets destroyed so kill timer as well
                }
                else
                {
                    string activeRectStr = ActiveRectStringDefault;
                    if (activeWrappedElement != null)
                        activeRectStr = activeWrappedElement.BoundingRectangle.ToString();

                    if (string.Equals(focElementRect, activeRectStr) == false)
                    {
                        DesktopLogger.WriteLine("focus change timer starts");
                        TimerManager.RefreshTimer(focuschangeTimer);
                    }
                    else if(TargetWindow.IsChromeApp(wrappedElement))
                    {
                        DesktopLogger.WriteLine("focus change timer starts - ChromeApp found");
                        TimerManager.RefreshTimer(focuschangeTimer);
                    }
                }
                
            }
            else
            {
                DesktopLogger.WriteLine("focus change timer - wrappedElement is NULL");
            }
        }

        private static void ShowKeyboard()
        {
            try
            {
                string oskPath32 = @"C:\Windows\winsxs\amd64_microsoft-windows-osk_31bf3856ad364e35_6.1.7600.16385_none_06b1c513739fb828\osk.exe";
                string oskPath64 = @"C:\windows\system32\osk.exe";

                string oskPath = (Environment.Is64BitOperatingSystem) ? oskPath64 : oskPath32;

                Process.Start(oskPath64);
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("manual open of the OSK exc: ", e);
            }
        }

        private bool IsPasswordNotifiying()
        {
            bool passwordNotifiying = false;
            if ( _optOutPasswordNotification == false &&
                   mPasswordNotificationWindow != null && _targetWindow != null
                   && _targetWindow.IsCurrentFieldPassword == true &&
                   mPasswordNotificationWindow.IsVisible == true && mPasswordNotificationWindow.Opacity >= 0.9)
                passwordNotifiying = true;
            return passwordNotifiying;
        }

        private void focuschangeTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(focuschangeTimer);
            MainWindow.RebuildAction rebuildAction = MainWindow.RebuildAction.FocusChange;
            if (focuschangeTimer.Tag != null)
            {
                if (focuschangeTimer.Tag is MainWindow.RebuildAction)
                {
                    rebuildAction = (MainWindow.RebuildAction)focuschangeTimer.Tag;
                }
            }
            focuschangeTimer.Tag = null;
            RebuildLayoutIfRectsHaveChanged(rebuildAction);
        }

        private void callbackRebuildTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(callbackRebuildTimer);
            isReadyToBuildLayout = true;
            RebuildLayoutIfRectsHaveChanged(_pendingRebuildAction);
        }

        private void hideIndicatorTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(hideIndicatorTimer);
            HideAndDestroyCurrentIndicator(" WINDOW MOVE Event ");
        }

        private async void RebuildLayoutIfRectsHaveChanged(MainWindow.RebuildAction rebuildAction)
        {
                string returnString = "";
                bool wasCalled = false;
                try
                {
                    #region Small Decision Block, Initial State, And No Target Window Handling
                    if (rebuildAction == MainWindow.RebuildAction.Unknown)
                    {
                        return;
                    }

                    if (_editBubble != null && _isEditBubbleVisible == true && (rebuildAction == RebuildAction.FocusChange))
                    {
                        DestroyTheCanvasAndInkIfWindowChanges();
                        return;
                    }
                    
                    if (isOnionSkinEnabled())
                    {
                        return;
                    }

                    // Merely preventing duplicate blanking here should not prevent the OCR Bubble from ultimately hiding when needed. 
                    if (m_pageController.IsPageEmpty() && _isEditBubbleVisible == false)
                    {
                        ResetOCRBubble(false);
                    }

                    IntPtr activeWin = Native.GetForegroundWindow();
                    AutomationElementWrapper wrappedElement = AutomationElementWrapper.FocusedElement;

                    if (wrappedElement != null)
                    {
                        activeWrappedElement = wrappedElement;

                        if (DisabledInTray)
                        {
                            if (IsPasswordNotifiying())
                            {
                                DesktopLogger.WriteLine("Rebuild action, Password is Notifiying: " + rebuildAction.ToString());
                                HidePasswordFieldNotification();
                            }
                            wasCalled = false;
                            return;
                        }
                        if (TargetWindow.IsChromeApp(wrappedElement))
                        {
                            if (mPenTipIsDown || !m_pageController.IsPageEmpty())
                            {                          
                                wasCalled = false;
                                return;                                
                            }
                        }
                        try
                        {
                            _targetWindow = new TargetWindow(activeWin, this.m_hWnd);
                        }
                        catch (Exception ex)
                        {
                            // No matter what, a target window is either currently intercepting or it isn't;
                            // the previous window's target is dropped, so this one counts as no target window
                            DesktopLogger.WriteLine("Rebuild Rects, target window: ", ex);
                            _targetWindow = null;
                        }

                        bool isCurrentlyIntercepting = true;
                        #endregion

                        #region Small/Temporary Decision Block (Determine if currently intercepting)
                        // Light weight check for whether we are intercepting/on a supported window
                        if (_targetWindow != null)
                        {
                            if (rebuildAction == RebuildAction.FocusChange || rebuildAction == MainWindow.RebuildAction.LocationMove)
                            {
                                isCurrentlyIntercepting = _targetWindow.IsSupported;
                                isReadyToBuildLayout = isCurrentlyIntercepting;
                            }
                            if (isCurrentlyIntercepting)
                            {
                                #endregion
                                #region Important Decision Block (What Can Change About the UI?)

                                Rect foregroundWindow = Native.GetForegroundWindowRect();
                                Rect currentFocusedElementRect = wrappedElement.BoundingRectangle;

                                // Field Location and Size changed - OR - Hide the indicator from OSK
                                bool fieldOrWinLocationChanged = Utility.RectangleUtility.TheseRectanglesAreSizedDifferently(foregroundWindow, lastForegroundWindowRect);
                                bool fieldSizeChanged = AutomationWrapper.TheseRectanglesAreSizedDifferently(currentFocusedElementRect, lastFocusedElementRect);
                                // field caused redrawing of the indicators or we are just hidding the OSK
                                bool OSKhidingThisOne = MainWindow.RebuildAction.OSKisShowing == rebuildAction;
                                bool cannotHideOSK = m_pageController.IsPageEmpty();
                                bool fingerIndicatorsHidden = m_touchMode == TouchMode.FINGER && !_indicatorsVisible;

                                OSKhidingThisOne = OSKhidingThisOne == true && cannotHideOSK == true;

                                // OSK Event, especially with the 1st show event before keyboard entirely spans screen, could have caused the redraw.
                                if (((MainWindow.RebuildAction.OSKisShowing == rebuildAction && _oskCausedRedrawing == true) ||
                                    (MainWindow.RebuildAction.LocationMove == rebuildAction && focuschangeTimer.IsEnabled == true)) &&
                                    (fieldOrWinLocationChanged == true || fieldSizeChanged == true))
                                {
                                    // There's another (but very rare) possiblility that windows sends us a periodic/semi-periodic with an OSK event rect & whatever active window event,
                                    // that summons a redraw despite no change in field or parent window size. If that's risk that should ever be a concern again, the temporary solution
                                    // can be comparing the location of the OSK between rebuilds, rather than just the size. E.g. add second condition to the focusChange.

                                    // This piece of code also is good at detecting parted files. In this error case the OSK is simply hidden until the field is refocused, which very logically should rightfully cause a focus change even if non-input window focus.

                                    rebuildAction = RebuildAction.FocusChange; // It is interesting that it is getting called from the FocusChanging
                                }

                                wasCalled = fieldSizeChanged || fieldOrWinLocationChanged || OSKhidingThisOne || fingerIndicatorsHidden ||
                                                                TargetWindow.IsChromeApp(wrappedElement) || RebuildAction.EditBubbleJustDestroyed == rebuildAction;
                                if (wasCalled)
                                {
                                    foregroundWindowPtr = Native.GetForegroundWindow();
                                    returnString = (fieldSizeChanged ? "Field Moved; " : "") + (fieldOrWinLocationChanged ? "ParentWindow Moved; " : "")
                                        + (OSKhidingThisOne ? "Redraw For OSK" : "");
                                    returnString += "  Reason for rebuild: " + rebuildAction;
                                    string rectString = wrappedElement.BoundingRectangle.ToString();
                                    bool isPassword = false;
                                    if (wrappedElement.IsPasswordElement && _targetWindow.IsWriteItSettingsWindow == false 
                                        && !IsExcludedElement(wrappedElement))
                                    {
                                        // just check if we have a current field in focus after a user warning and keyboard has come up
                                        // and the rect is same as what we noticed last time.
                                        if (!IndicatorsVisible)
                                        {
                                            if (string.Equals(rectString, passwordRect,StringComparison.OrdinalIgnoreCase) || rebuildAction != RebuildAction.FocusChange)
                                            {
                                                // we need to recompute for LocationMove but in other cases we may block.
                                                if (rebuildAction == RebuildAction.LocationMove || rebuildAction == RebuildAction.WindowMove)
                                                {
                                                    if (IsPasswordNotifiying() == true)
                                                    UpdatePasswordNotificationLocation(wrappedElement.BoundingRectangle);
                                                }
                                                wasCalled = false;
                                                if (AutomationWrapper.IsAnEmptyRectangle(currentFocusedElementRect) == false)
                                                    lastFocusedElementRect = currentFocusedElementRect;
                                                return;
                                            }
                                        } 
                                        passwordRect = rectString;
                                        isPassword = true;
                                    }
                                    else
                                    {
                                        if (IsPasswordNotifiying())
                                            HidePasswordFieldNotification();
                                       
                                        passwordRect = string.Empty;
                                    }

                                    HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, startRedraw");
                                    DestroyAllIndicators();
                                    if (isPassword)
                                    {
                                        if (!OSKisShowing())
                                            OSKHandler.CallOskEXE(false);
                                        ShowPasswordFieldNotification(wrappedElement.BoundingRectangle);
                                        wasCalled = false;
                                        if (AutomationWrapper.IsAnEmptyRectangle(currentFocusedElementRect) == false)
                                            lastFocusedElementRect = currentFocusedElementRect;
                                        
                                        return;
                                    }

                                    if (RebuildAction.OSKisShowing != rebuildAction) // no need to reset OCR bubbles and other settings on keyboard show
                                        ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, supported", false);

                                    if (this.Opacity > 0 || rebuildAction == RebuildAction.ChangedOrientation)
                                        isReadyToBuildLayout = true;

                                    if (_targetWindow != null)
                                    {
                                        _browserAddressBarHasFocus = _targetWindow.IsBrowserAddressBar;
                                    }

                                    //Tablet mode - this will result in drawing twice per one event
                                    if(this.IsThisAKillOskState(rebuildAction))
                                        StopAndCloseOSKInAnyCase(Utility.RectangleUtility.IsAValidRect(_oskRect));    

                                    if (RebuildAction.Unknown == rebuildAction)
                                        rebuildAction = RebuildAction.FocusChange;

                                    // The most complicated path of this entire file.
                                    // Unfortunatly, this chunk was used for default build as well as a focus on field if current target is to an reroute to.
                                    #region Big Decision Block (BUILD)

                                    buildUI(rebuildAction);
                                    #endregion

                                    DesktopLogger.WriteLine("Returned from build !!!!!!!!!!!!!!!!!!!!!");
                                    RemoveSmallerOverlappedIndicators(_writeableCanvasIndicators); // this should not have been needed, otherwise hiding messes up TW logic.
                                    if (AutomationWrapper.IsAnEmptyRectangle(currentFocusedElementRect) == false)
                                        lastFocusedElementRect = currentFocusedElementRect;

                                    lastForegroundWindowRect = foregroundWindow;
                                    return;
                                }
                                #endregion
                            }
                            else
                            {
                                #region Small Decision Block (Handle Targeting an Unsupported Window & Hide/Destroy What Was Showing)
                                // Automatic blankout for any source object that is not a target winodw.
                                // I.E could effectively destroy any pen menu version Focused on (though concern about performance, we always keep it visible currently,
                                // and it seems performance is fine. Performance did improve with blank condition checking less, but performance probably isn't captive to this block.
                                #endregion
                                throw new RerouteLogicException("Window not supported: ");
                            }
                        }
                        else
                        {
                            throw new RerouteLogicException("No Target Window: ");
                        }
                    }
                    else
                    {
                        activeWrappedElement = null;
                        throw new RerouteLogicException("No Element: ");
                    }
                }
                catch (RerouteLogicException)
                {
                    ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, not supported", false);
                    HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, window not supported");
                    DestroyAllIndicators();
                    DestroyTheCanvasAndInkIfWindowChanges();
                }
                catch (Exception ex)
                {
                    ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, not supported", false);
                    HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, window not supported");
                    DestroyAllIndicators();
                    DestroyTheCanvasAndInkIfWindowChanges();
                    DesktopLogger.WriteLine("Rebuild Rects Exception: ", ex); // big problem!
                }
                finally
                {
                    this.UpdateLayout();
                    _editBubbleJustDestroyed = false;
                    if (_targetWindow == null || _targetWindow.IsCurrentFieldPassword == false)
                    {
                        passwordRect = string.Empty;
                    }
                    returnString = returnString + "Rebuild Event: " + rebuildAction + ", Indicators Visible: " + _indicatorsVisible + ", and rebuild was initiated: " + wasCalled;
                }
        }

        private bool IsThisAKillOskState(MainWindow.RebuildAction rebuildAction)
        {
            bool focusChanged = rebuildAction == RebuildAction.FocusChange;
            bool isOSKVisible = Utility.RectangleUtility.IsAValidRect(_oskRect);
            DesktopLogger.WriteLine("OSK is Visible? " + isOSKVisible + " REBUILDAction: " + rebuildAction + "  OSKRect: " +_oskRect);
            if(isOSKVisible == true)
                return (focusChanged == true);
            return false;
        }

        private bool OSKisShowing()
        {
            // When called when the person is still writing, we were attempting to do redundant operations; moved them
            // here, and prevented bad states by including a check for empty pages in the call.
            double screenWidth = SystemParameters.PrimaryScreenWidth;
            double screenHeight = SystemParameters.PrimaryScreenHeight;
                        Rect screenShareRect = new Rect { X = 0, Y = 0, Height = screenHeight, Width = screenWidth };

            bool? oskVisible = Native.IsOSKVisible(screenShareRect, out _oskRect);

            return oskVisible == true;
           
        }

        private async System.Threading.Tasks.Task UpdatePasswordNotificationLocation(UIA.Rect passwordRect)
        {
                if (this.mPasswordNotificationWindow != null && this.mPasswordNotificationWindow.IsVisible == true)
                {
                    ShowPasswordFieldNotification(passwordRect, adjustOnly: true); // separate from hijacking the rebuild
                }
        }

        private void DestroyAllIndicators()
        {
            if (_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
                WriteableIndicator.DestroyAll(_writeableCanvasIndicators);
            _browserAddressBarHasFocus = false;
        }

        private void HideAndDestroyCurrentIndicator(string callerName = "")
        {            
            SIndicatorHidden("HideDestroy: "+callerName);
            _lastActiveWriteableIndicator = null; // this iteraton of the logic will leave the W Indicator destroyed.
            _browserAddressBarHasFocus = false;
        }

        private async void buildUI(RebuildAction rebuildAction)
        {
                        try
            {
                if (DisabledInTray)
                {
                    return;
                }
                if (rebuildAction == RebuildAction.Unknown)
                {
                    return;
                }

                if (_targetWindow == null)
                {
                    IntPtr activeWin = Native.GetForegroundWindow();
                    _targetWindow = new TargetWindow(activeWin, this.m_hWnd);
                }

                if (isReadyToBuildLayout && _targetWindow != null)
                {
                    isActiveProcessMetro = _targetWindow.IsMetroApp;
                    isActiveProcessChrome = _targetWindow.IsChromeBrowser;
                    DesktopLogger.WriteLine("ready to rebuild UI");
                    if (ShowSingleFocusedIndicatorOnly)
                    {
                        _targetWindow.GetOnlyFocussedTextField();
                        if (ocrBubble != null)
                        {
                            ocrBubble.UpdateImageButton(!_targetWindow.IsNotepad);
                        }
                    }
                    else
                    {
                        _targetWindow.GetAllTextFields();
                    }

                    // Hide Entire Overlay if no indicators could possibly be drawn.
                    if (_targetWindow.HasTextInputFields == true)
                    {
                        #region Big Decision Block (Collect Writeable Indicators)
                        List<AutomationElementWrapper> textFieldsCollection = _targetWindow.getTextFieldsCollection();
                        if (_targetWindow.CurrentWindowAutomationElement != null) // currentfieldWrapper() usually != null, but it is possible for this to happen on "Reply" when the To: field has focus.
                        {
                            // Ubiquesoftware or Ubique (Chat/Text Client) can mistake control boxes for buttons v. popups and eat up to half of the interceptable surface area.
                            // This function allows for a maximized interceptable surface area (greater accuracy of writable detection as a whole)
                            // by re-classifying the remaining empty areas on these windows as if they are editable & would contain text &,
                            // them being a pop-up window instead would have an auotmatic OCR translation equivalent.
                            
                            // This was the source of the "auto-OCR problems in preview" that were observed on a multitude of chat clients, not just Ubique, e.g. Trillian

                            bool isActiveProcessBrowser = _targetWindow.IsBrowser;
                            // context menu check was needed in WordPad & whatever else to remove the font toolbar indicators that are sometimes detected there.
                            MouseTouchHelper.Actions = GetActionFlags(_targetWindow);

                            UIA.Rect windowFrame = _targetWindow.CurrentWindowAutomationElement.BoundingRectangle;
                            AutomationElementWrapper facebookfirefoxSearchSiblingButton = _targetWindow.FacebookFirefoxSearchSiblingButton;
                           
                            bool oskVisible = OSKisShowing();
                            Rect settingsWindowRect = new Rect(); // zero rect if not shown
                            if (IsSettingsWindowShown())
                                settingsWindowRect = new Rect(mSettingsWindow.Left, mSettingsWindow.Top, mSettingsWindow.Width, mSettingsWindow.Height);

                            DesktopLogger.WriteLine("settingsWindowRect: " + settingsWindowRect.ToString());

                            _writeableCanvasIndicators = WriteableIndicator.GetAllWriteableIndicators(this.CanvasHolder, textFieldsCollection, windowFrame, oskVisible, _oskRect, settingsWindowRect,
                                                                                                        isActiveProcessBrowser, isActiveProcessMetro, isActiveProcessChrome, facebookfirefoxSearchSiblingButton);

                            DesktopLogger.WriteLine(string.Format("buildLayout. Get all indicators. Count: {0}; AE Count: {1}", _writeableCanvasIndicators.Count, textFieldsCollection.Count));

                            if (_writeableCanvasIndicators.Count <= 0)
                            {
                                throw new RerouteLogicException();
                            }

                            if (mWriteableIndicatorCondition == WriteableIndicatorCondition.InputFocusOutDeviceRange)
                            {
                                SIndicatorAllInactiveVisible(rebuildAction);
                            }
                            else if (mWriteableIndicatorCondition >= WriteableIndicatorCondition.InputFocusedInDeviceRange)
                            {
                                if (m_globalHoverEnabled == true)
                                {
                                    if (peneventlib_hover_inrange == true)
                                    {
                                        SIndicatorAllInactiveVisible(rebuildAction);

                                        if (ShowSingleFocusedIndicatorOnly && !DisabledInTray && IsThisAKillOskState(rebuildAction))
                                            StopAndCloseOSKInAnyCase(Utility.RectangleUtility.IsAValidRect(_oskRect));
                                    }    
                                }
                                else
                                {
                                    if (ShowSingleFocusedIndicatorOnly)
                                        SIndicatorAllInactiveVisible(rebuildAction);
                                    else
                                        SIndicatorAwareHidden();
                                }
                            }
                            #endregion

                            this.UpdateLayout(); // make sure we don't have stale graphics before returning;
                            return;
                        }
                        else
                            throw new RerouteLogicException();
                    }
                    else
                        throw new RerouteLogicException();
                }
                return;
            }
            catch (RerouteLogicException rle)
            {
                HideAndDestroyCurrentIndicator("RebuildLayoutIfRectsHaveChanged, startRedraw");
                DestroyAllIndicators();
                ResetAndHideAll("RebuildLayoutIfRectsHaveChanged, supported", false);
                this.UpdateLayout(); // make sure we don't have stale graphics before returning;
                return;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Problem in Building UI: ", ex);
                return;
            }
            finally
            {
                _pendingRebuildAction = RebuildAction.Unknown;
            }
        }

        private void HidePasswordFieldNotification()
        {
            if (this.mPasswordNotificationWindow != null)
                this.mPasswordNotificationWindow.Hide();
        }

        private void ShowPasswordFieldNotification(UIA.Rect elementRect, bool adjustOnly = false)
        {
            try
            {
                if (!_optOutPasswordNotification && this.mPasswordNotificationWindow != null && AutomationWrapper.IsAValidRect(elementRect))
                {                   
                    double expectedtop = elementRect.Top + elementRect.Height + 5;
                    double expectedleft = elementRect.Left;
                    this.mPasswordNotificationWindow.Left = ScalingHelper.getInstance().DPIValueConvert(expectedleft);

                    double untouchedTop = elementRect.Top - 5.0;
                    double localrequiredtop = ScalingHelper.getInstance().DPIValueConvert(expectedtop) + this.mPasswordNotificationWindow.ActualHeight;
                    double localheight = this.mPasswordNotificationWindow.Height;
                                     
                    if (localrequiredtop > ApplicationWindowRectangle.Height)                                
                        this.mPasswordNotificationWindow.Top = ScalingHelper.getInstance().DPIValueConvert(untouchedTop) - localheight;                       
                    else
                        this.mPasswordNotificationWindow.Top = ScalingHelper.getInstance().DPIValueConvert(expectedtop);
             
                        if (!adjustOnly)
                        this.mPasswordNotificationWindow.Show();

                    double localrequiredwidth = ScalingHelper.getInstance().DPIValueConvert(expectedleft) + this.mPasswordNotificationWindow.ActualWidth;
                    double processwidth = SystemParameters.WorkArea.Left + SystemParameters.WorkArea.Width;
                    localrequiredwidth -= processwidth;

                    if (localrequiredwidth > 0)
                        this.mPasswordNotificationWindow.Left -= localrequiredwidth;                    
                }
            }
            catch (Exception e)
            {
                DesktopLogger.WriteLine("Showing Password Field Notification exc: ", e);
            }
        }

        AutomationElementWrapper currentElement = null;

        private int MouseHookCallback(int nCode, IntPtr wParam, IntPtr lParam)
        {
          
                if (nCode >= 0)
            {
                if (ActionControlHelper.HideCanvasReason.Nothing != MouseTouchHelper.IsCanvasHidden())
                {
                    if (513 == (int)wParam || 516 == (int)wParam || 519 == (int)wParam || 523 == (int)wParam)
                    {
                        if (ActionControlHelper.HideCanvasReason.TouchEvent == MouseTouchHelper.IsCanvasHidden())
                            TimerManager.StopTimer(this.reshowUITimer);
                    }
                    else if (514 == (int)wParam || 517 == (int)wParam || 520 == (int)wParam || 524 == (int)wParam)
                    {
                        if (!MouseTouchHelper.WaitingForHideCanvas() && !this.reshowUITimer.IsEnabled)
                        {
                            if (ActionControlHelper.HideCanvasReason.MouseEvent == MouseTouchHelper.IsCanvasHidden())
                                this.reshowUITimer.Interval = ts_mouse;
                            else
                                this.reshowUITimer.Interval = ts_touch;
                            TimerManager.RefreshTimer(this.reshowUITimer);
                        }
                    }                    
                }
                else
                {
                    
                    if (514 == (int)wParam || 517 == (int)wParam || 520 == (int)wParam || 524 == (int)wParam)
                    {
                        TimerManager.RefreshTimer(this.focuschangeTimer);
                    }
                }
            }
            return WinEventHook.CallNextHookEx(_mouseHookID, nCode, wParam, lParam);
        }

        private void reshowUITimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(this.reshowUITimer);
            this.reshowUITimer.Tag = null;
            MouseTouchHelper.StopHidingCanvas();
            ShowCanvas();
        }

        private void mCommandProcessingDelayTimer_Tick(object sender, EventArgs e)
        {
            if (mPendingCommandGesture == null)
                return;

            TimerManager.StopTimer(mCommandProcessingDelayTimer);
            m_pageController_OnNewCommandRecognized(mPendingCommandGesture);
            mPendingCommandGesture = null;
        }

        private void mIndicatorHideTimer_Tick(object sender, EventArgs e)
        {
            TimerManager.StopTimer(mIndicatorHideTimer);
          
            if (!m_pageController.IsPageEmpty())
                return;

            if ((ocrBubble == null || !ocrBubble.IsVisible) )
            {
                 if(!isOnionSkinEnabled() ){
                    SIndicatorHidden("mInidcatorHideTimerTick, OCR Bubble not visible");
                    if (m_inkCanvas != null)
                        m_inkCanvas.Visibility = Visibility.Collapsed;
                }
            }

            HoverLeaveStatsChange();
        }

        #region onion skin Start   
        private double GetOnionSkinWindowHeight()
        {
            double height = 0;
            ResourceDictionary dictionary = System.Windows.Application.Current.Resources;
            foreach (ResourceDictionary d in dictionary.MergedDictionaries)
            {
                if ((d.Source.Equals(uriFingerModeStyle) && m_touchMode == TouchMode.FINGER)
                    || (d.Source.Equals(uriPenModeStyle) && m_touchMode == TouchMode.PEN))
                {
                    height = (double)(d["OnionSkinWindowHeight"]);
                    break;
                }
            }
            return height;
        }
        #endregion  //OnionSkin End
    }
}
