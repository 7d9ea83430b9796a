/*
 * Builds the ink canvas and drives the writeable indicators, the edit bubble and the pen menu for
 * the main window. Window-event hook callbacks from other windows record a reason in
 * _pendingRebuildAction and restart callbackRebuildTimer, so a burst of events leads to one
 * rebuild once that timer fires. The location callback can also start hideIndicatorTimer. The
 * SIndicator methods share _currentState, _indicatorsVisible, _writeableCanvasIndicators and
 * _lastActiveWriteableIndicator, and HoverLeaveStatsChange picks among them. Pen menu handlers
 * change canvas modes, pen settings, the clipboard and undo. NodeUpdated receives page node
 * changes and passes the newest text line to the OCR bubble.
 */
using com.evritra.OCRPreviewControl;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.writeanywhere.Settings.Enumerations;
using com.evritra.writeanywhere.view;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Windows;
using System.Windows.Forms;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Threading;

namespace com.evritra.writeanywhere.app
{
    public partial class MainWindow : System.Windows.Window, PageUpdateObserver
    {
        /// <summary>
        /// Setups up the PIL-based ink canvas in the window UI.
        /// </summary>
        private void SetupCanvas()
        {
            // instantiate the wa ink canvas with the necessary parameters (pagecontroller, strokebuilder, annotationmanager?)
            m_inkCanvas = new WAInkCanvas(m_pageController, m_strokeBuilder);
            // Sizes the new canvas from the primary screen's width and height before it is added
            // to CanvasHolder.
            this.SwitchCanvasDimensionsBasedOnLandscape(System.Windows.SystemParameters.PrimaryScreenWidth, System.Windows.SystemParameters.PrimaryScreenHeight, false);
            // set up ink canvas event handlers

            // This is a workaround
            // When InkCanvas added firstly, it take no effect on ot Please refer to the below article.
            // http://stackoverflow.com/questions/24967860/inkcanvas-strokes-are-not-rendered-as-a-solid-line-before-being-finished
            Action action = () =>
            {
            };
            if (m_inkCanvas != null)
            {
                // Invoke runs the empty action at Render priority and waits for it, so queued
                // dispatcher work at that priority or higher is handled before setup continues.
                m_inkCanvas.Dispatcher.Invoke(action, DispatcherPriority.Render);

                // The visibility handler reads m_inkCanvas itself, so it must be attached only
                // after the field is assigned.
                m_inkCanvas.IsVisibleChanged += m_inkCanvas_IsVisibleChanged;
                // A selected crop rectangle goes to the onion skin window only if that window
                // exists. Otherwise the selection is dropped.
                m_inkCanvas.CropRectangleSelected += rect => { if (mOnionSkinWindow != null) mOnionSkinWindow.SaveCropRectangle(rect); };
                // The size handler does nothing.
                m_inkCanvas.SizeChanged += m_inkCanvas_SizeChanged;
                m_inkCanvas.Visibility = System.Windows.Visibility.Visible;
            }
            bool bEnableGestureInCanvas;
            // TryGet sets GesturesEnabled only when the setting can be read. If it can't, the
            // canvas keeps its own default.
            if (SettingsManager.Instance.TryGet<bool>(SettingsKey.PenMenu_EnableGesturesForCanvas, out bEnableGestureInCanvas, SettingsLocation.Processable))
            {
                m_inkCanvas.GesturesEnabled = bEnableGestureInCanvas;
            }

            // The Contains check keeps the canvas from being added twice if setup runs again.
            // UpdateLayout measures and arranges at once, so layout sizes are ready right away.
            if (!this.CanvasHolder.Children.Contains(m_inkCanvas))
            {
                this.CanvasHolder.Children.Add(m_inkCanvas);
                this.CanvasHolder.UpdateLayout();
            }
            try
            {
                #region Test
                // If reading the setting throws, the catch below logs the error and sets
                // single-indicator mode to false.
                ShowSingleFocusedIndicatorOnly = SettingsManager.Instance.Get<bool>(SettingsKey.Indicator_single_mode, SettingsLocation.Processable);
                if (!ShowSingleFocusedIndicatorOnly)
                {
                    DesktopLogger.WriteLine("ShowSingleFocusedIndicatorOnly should not be FALSE!!!, (SET IN SETTINGS!! ): ", DesktopLogger.DEBUG_LEVEL.INTERMEDIATE);
                }
                #endregion
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("ShowSingleFocusedIndicatorOnly should not be FALSE!!!, ", ex);
                ShowSingleFocusedIndicatorOnly = false;
            }

            // firstRun is set by UserOptIn when the opt-in dialog is shown. Either that or a major
            // update shows the blank-canvas message.
            if (firstRun || _isMajorUpdate)
            {
                m_inkCanvas.ShowBlankCanvasMessage();
            }
        }
        void m_inkCanvas_SizeChanged(object sender, System.Windows.SizeChangedEventArgs e)
        {
        }
        void m_inkCanvas_IsVisibleChanged(object sender, System.Windows.DependencyPropertyChangedEventArgs e)
        {
            // The event arguments are ignored. The flag is true for both Visible and Hidden and
            // false only for Collapsed. The value is passed as is to
            // EnableSettingsIfCanvasIsHidden.
            bool isCanvasVisible = System.Windows.Visibility.Visible == m_inkCanvas.Visibility || System.Windows.Visibility.Hidden == m_inkCanvas.Visibility;
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.EnableSettingsIfCanvasIsHidden(isCanvasVisible);
            }
        }
        /// <summary>
        /// If the point is inside the writing range, the stretcher adjusts the canvas and the
        /// indicators are hidden when the bubble covers them. If it is outside, the pending OCR
        /// words are sent to typeset and the edit bubble is torn down. Does nothing until
        /// SetupEditBubble has created a stretcher.
        /// </summary>
        private void StretchEditBubble(com.evritra.utilities.LinearInterpolation.Point point)
        {
            if (_editBubbleStretcher != null)
            {
                    //Handle Edit mode to manage control box.
                    if (_editBubbleStretcher.IsPointInWritingRange(point))
                    {
                        // The result is kept in _editBubbleIsCoveringWI, so later calls know
                        // whether the bubble covers the writing indicator.
                        _editBubbleIsCoveringWI = _editBubbleStretcher.AdjustCanvas();
                        //Handle Results, Inserting or bubble is covered.
                        if (_editBubbleIsCoveringWI)
                            SIndicatorHidden();
                    }
                    else
                    {
                        // Words are committed only when the page holds ink. The word count is 0
                        // when there is no OCR bubble.
                        if (!this.m_pageController.IsPageEmpty()) 
                        {    
                            int bubbleWordCount = (ocrBubble == null) ? 0 : ocrBubble.BubbleWordCount;
                            PushOCRWordToTypeset(bubbleWordCount,
                            com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.InsertType.touch,
                            com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations.Metrics.InsertTextType.ink);
                        }
                        // Destroys the bubble, drops the stretcher and resets both flags. Later
                        // calls then do nothing until a new bubble is set up.
                        if (_editBubble != null)
                            _editBubble.Destroy();
                        _editBubbleStretcher = null;
                        _isEditBubbleVisible = false;
                        _editBubbleIsCoveringWI = false;
                    }
            }
        }
        /// <summary>
        /// The canvas rectangle comes from CanvasHolder's left and top margins and its Width and
        /// Height. The region is copied into a WPF Rect. The bubble's width comes from ocrBubble,
        /// so ocrBubble must be non-null here. Each call replaces any previous bubble and
        /// stretcher, and every path that returns gives true.
        /// </summary>
        private bool SetupEditBubble(com.evritra.rallazo.pil.nodes.BoundingRegion rect, com.evritra.rallazo.pil.gesture.GestureType gestype)
        {

            System.Windows.Rect canvasRect = new System.Windows.Rect(CanvasHolder.Margin.Left, CanvasHolder.Margin.Top, CanvasHolder.Width, CanvasHolder.Height);
            System.Windows.Rect boundingRegion = new System.Windows.Rect(rect.getLeft(),rect.getTop(), rect.getWidth(), rect.getHeight());

            //Creating Edit Bubble Area
            if(_editBubble != null)
                _editBubble = null;

            _editBubble = new EditBubble(CanvasHolder, gestype);

            _editBubble.Width = ocrBubble.Width;

            _editBubble.Update(canvasRect, boundingRegion);
            // The stretcher is tied to the last active indicator, which is the one it checks for
            // cover and range.
            _editBubbleStretcher = new CanvasStretcher(_editBubble, canvasRect, this._lastActiveWriteableIndicator);
           
            return true;
        } 
        /// <summary>
        /// Clears the PIL-based ink canvas from the window UI.
        /// </summary>
        private void ClearLayout()
        {
            // Disposes canvaslist and the target window and removes all children from
            // CanvasHolder, which includes the ink canvas.
            if (canvaslist != null)
            {
                canvaslist.Dispose();
            }

            if (this.CanvasHolder.Children.Count > 0)
                this.CanvasHolder.Children.Clear();

            if (_targetWindow != null)
            {
                _targetWindow.Dispose();
            }
        }
        /// <summary>
        /// Callback for window move events. Events are ignored while the session is locked, when
        /// there is no window handle, when the object is not the window itself or is a child, and
        /// when the window is this app's own window (m_hWnd).
        /// </summary>
        private void WinEventMoveCallback(IntPtr hWinEventHook, uint eventType, System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (isSessionLocked)
                    return;

                if (IntPtr.Zero == hwnd)
                    return;

                if (idObject != (int)AccessibilityObjectIds.OBJID_WINDOW || idChild != 0)
                    return;

                if (m_hWnd != hwnd)
                {
                    // Stops any pending indicator hide before the rebuild is queued.
                    TimerManager.StopTimer(hideIndicatorTimer);
                    // Only one pending reason is kept. A later event of another kind overwrites it
                    // before the rebuild timer fires.
                    _pendingRebuildAction = RebuildAction.WindowMove;

                    //// stop and restart the timer.
                    TimerManager.RefreshTimer(callbackRebuildTimer);

                    return;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Move Callback exception: ", ex);
                
            } 
        }

        private void WinEventScrollCallback(IntPtr hWinEventHook, uint eventType, System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            if (isSessionLocked)
                return;

            if (IntPtr.Zero == hwnd)
                return;

            // Unlike the other callbacks, this one also accepts object id -8 besides the window
            // object. Unlike the move callback, it leaves the hide timer running.
            if ((-8 != idObject && idObject != (int)AccessibilityObjectIds.OBJID_WINDOW) || idChild != 0)
                return;

            if (m_hWnd != hwnd)
            {
                _pendingRebuildAction = RebuildAction.Scroll;
                // stop and restart the timer.
                TimerManager.RefreshTimer(callbackRebuildTimer);
                return;
            }
        }
        /// <summary>
        /// Location changes count only while the page holds no ink and no edit bubble is visible.
        /// With ink on the page, the event is dropped and nothing is queued.
        /// </summary>
        private void WinEventLocationCallback(IntPtr hWinEventHook, uint eventType, System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {
            try
            {
                if (isSessionLocked)
                    return;

                if (IntPtr.Zero == hwnd)
                    return;

                if (idObject != (int)AccessibilityObjectIds.OBJID_WINDOW || idChild != 0)
                    return;

                if (m_hWnd != hwnd)
                {
                    if (m_pageController.IsPageEmpty())
                    {
                        //if edit bubble is on screen, do not do anything
                        if (_editBubble == null || !_isEditBubbleVisible)
                        {
                            //if there's a location change on native app, need to start the hide timer. start the timer only when it hasn't been started.
                            if (Native.GetForegroundWindow() == hwnd) 
                            {
                                // The hide timer is started only when the event's window is in the
                                // foreground and the target is not a universal app.
                                if(_targetWindow == null || !_targetWindow.IsUniversalApp)
                                {
                                    bool isQuickSearch = false;              
                                    // do not hide indicators when quick search is open.
                                    // to reference: Skype, hangout chat (or quick search chat), quick translate in China
                                    // Quick translate and Skype will be managed with hide timers.
                                    if (m_touchMode == TouchMode.FINGER)
                                    {
                                        if (_targetWindow != null)
                                        {
                                            AutomationElementWrapper targetElement = _targetWindow.getFocusedElement();
                                            // Both strings are lowercased before comparing, so
                                            // case differences in the control type or name don't
                                            // matter.
                                            if (targetElement != null
                                                && targetElement.ControlTypeProgrammaticName.ToLower() == "controltype.image"
                                                && targetElement.Name.ToLower() == "quick search")
                                            {
                                                isQuickSearch = true;
                                            }
                                        }
                                    }

                                    if (!isQuickSearch)
                                    {
                                        // StartTimerIfNotEnabled leaves a running hide timer
                                        // alone. Repeated location events don't push the hide
                                        // back, while they do restart the rebuild timer below.
                                        TimerManager.StartTimerIfNotEnabled(hideIndicatorTimer);
                                    }
                                }
                            }
                            // The LocationMove rebuild is queued even when the hide timer was not
                            // started, for example when the window is not in the foreground.
                            _pendingRebuildAction = RebuildAction.LocationMove;
                            // stop and restart the timer.
                            TimerManager.RefreshTimer(callbackRebuildTimer);
                        }//close edit bubble
                    }//close IsPageEmpty()
                    return;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Location Callback exception: ", ex);

            }
        }
        /// <summary>
        /// Callback for foreground changes. It compares the bounding rectangle of the focused
        /// element with the one last marked active. If they differ, a FocusChange rebuild is
        /// queued; otherwise a ForegroundChange rebuild is queued.
        /// </summary>
        private void WinEventForegroundCallback(IntPtr hWinEventHook, uint eventType, System.IntPtr hwnd, int idObject, int idChild, uint dwEventThread, uint dwmsEventTime)
        {

            try
            {
                if (isSessionLocked)
                    return;

                if (IntPtr.Zero == hwnd)
                    return;

                //if the event is a focus change, we still need to rebuild our indicators, because the active window may not have changed - 
                //its chrome window might have just lost the focus to youtube, for example.
                if (idObject != (int)AccessibilityObjectIds.OBJID_WINDOW || idChild != 0)
                    return;

                if (m_hWnd != hwnd)
                {
                    bool focusedElementChanged = false;
                    try
                    {
                        AutomationElementWrapper focusedElement = AutomationElementWrapper.FocusedElement;
                        if (focusedElement != null && activeWrappedElement != null)
                        {
                            // If either element is null or the lookup throws,
                            // focusedElementChanged stays false and the event counts as a
                            // ForegroundChange.
                            focusedElementChanged = !(AutomationWrapper.TheseRectanglesAreEquivalentAndOnACommonPlane(focusedElement.BoundingRectangle, activeWrappedElement.BoundingRectangle));
                        }
                    }
                    catch
                    {
                        //do nothing with the error intentionally.
                    }

                    if (focusedElementChanged)
                    {
                        _pendingRebuildAction = RebuildAction.FocusChange;
                    }
                    else
                    {
                        _pendingRebuildAction = RebuildAction.ForegroundChange;
                    }
                    // stop and restart the timer.
                    TimerManager.RefreshTimer(callbackRebuildTimer);
                    return;
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Foreground Callback exception: ", ex);
            }


        }

        /// <summary>
        /// Asks for the accessible object behind the event's window, object and child ids. Does
        /// nothing while the session is locked.
        /// </summary>
        private void accessibilityRequestCallback(IntPtr hWinEventHook,
            uint eventType,
            IntPtr hwnd,
            int idObject,
            int idChild,
            uint dwEventThread,
            uint dwmsEventTime)
        {
            if (isSessionLocked)
                return;

            Accessibility.IAccessible accObj;
            object varChild;
            Native.AccessibleObjectFromEvent(hwnd, (uint)idObject, (uint)idChild, out accObj, out varChild);
        }
        /// <summary>
        /// If there are indicators in the list, each one is set to Hidden and redrawn. Otherwise
        /// only the last active indicator is hidden, if it isn't already, and the OCR bubble is
        /// refreshed when the page has ink. _indicatorsVisible ends false in every case.
        /// </summary>
        async void SIndicatorHidden(string callerName = "")
        {
            bool anytransition = false;
            //Context Clear
            if(_writeableCanvasIndicators != null && _writeableCanvasIndicators.Count > 0)
            {
                // This branch hides the whole list but does not refresh the OCR bubble.
                _currentState = WriteableIndicator.IndicatorState.Hidden;
                foreach(WriteableIndicator writeableCanvas in _writeableCanvasIndicators)
                {
                    writeableCanvas.State = _currentState;
                    writeableCanvas.DrawIndicatorRectangle();
                    anytransition = true;
                }
            }
            else if(_lastActiveWriteableIndicator != null)
            {
                if(_lastActiveWriteableIndicator.State != WriteableIndicator.IndicatorState.Hidden)
                {
                    anytransition = true;
                    _lastActiveWriteableIndicator.State = WriteableIndicator.IndicatorState.Hidden;
                    _currentState = WriteableIndicator.IndicatorState.Hidden;
                    _lastActiveWriteableIndicator.DrawIndicatorRectangle();
                    _indicatorsVisible = false;
                }
                if (!m_pageController.IsPageEmpty()) 
                {
                    //UI changes
                    UpdateOCRBubble();
                }
            }

            _indicatorsVisible = false;
        }

        /// <summary>
        /// Sets every indicator to Aware, yet counts them as not visible. Locks on
        /// _writeableCanvasIndicators, so the list must be non-null here.
        /// </summary>
        private async void SIndicatorAwareHidden()
        {     
            _currentState = WriteableIndicator.IndicatorState.Aware;
            _indicatorsVisible = false;
            lock (_writeableCanvasIndicators)
            {
                foreach (WriteableIndicator writeableCanvas in _writeableCanvasIndicators)
                {
                    writeableCanvas.State = _currentState;
                    writeableCanvas.DrawIndicatorRectangle();
                }
            }
            if (!m_pageController.IsPageEmpty())
            {
               
                //UI changes
                UpdateOCRBubble();
            }
        }

        /// <summary>
        /// Sets every indicator to InactiveVisible under the list lock. _indicatorsVisible becomes
        /// true only inside the loop, so an empty list leaves it unchanged.
        /// </summary>
        private async void SIndicatorAllInactiveVisible(RebuildAction rebuildAction = RebuildAction.Unknown)
        {            
                lock (_writeableCanvasIndicators)
                {
                    _currentState = WriteableIndicator.IndicatorState.InactiveVisible;
                    foreach (WriteableIndicator writeableCanvas in _writeableCanvasIndicators)
                    {
                        writeableCanvas.State = _currentState;
                        writeableCanvas.DrawIndicatorRectangle();
                        _indicatorsVisible = true;
                    }
                    if (!m_pageController.IsPageEmpty())
                        UpdateOCRBubble();
                }
            return;
        }

        /// <summary>
        /// The last active indicator becomes ActiveVisible and every other indicator is Hidden.
        /// Needs both the list and the last active indicator; if either is null, nothing changes.
        /// </summary>
        private async void SIndicatorSingleVisible(RebuildAction rebuildAction = RebuildAction.Unknown)
        {
            //Object Busy
            if (_writeableCanvasIndicators != null && _lastActiveWriteableIndicator != null)
            {

                _currentState = WriteableIndicator.IndicatorState.ActiveVisible;
                // Locks the last active indicator first, then the list. The other methods here
                // lock only the list, so any new code that takes both locks should keep this
                // order.
                lock (_lastActiveWriteableIndicator)
                {
                    lock (_writeableCanvasIndicators)
                    {
                        foreach (WriteableIndicator writeableCanvas in _writeableCanvasIndicators)
                        {
                            // Reference equality picks out the active indicator. If it is no
                            // longer in the list, every listed indicator ends up hidden.
                            writeableCanvas.State = (_lastActiveWriteableIndicator == writeableCanvas) ? _currentState : WriteableIndicator.IndicatorState.Hidden;
                            writeableCanvas.DrawIndicatorRectangle();
                        }
                        _indicatorsVisible = true;
                    }
                    if (!m_pageController.IsPageEmpty())
                        UpdateOCRBubble();
                }
            }
            return;
        }
        
        /// <summary>
        /// Picks the indicator state after hover leaves. A visible edit bubble means hidden.
        /// InputFocusOutDeviceRange means all inactive-visible. From InputFocusedInDeviceRange up,
        /// the single-indicator setting picks inactive-visible or aware, unless global hover is on
        /// and the pen is out of range, which means hidden. Any other condition leaves the
        /// indicators as they are.
        /// </summary>
        private void HoverLeaveStatsChange()
        {
            //if edit bubble is visible, always hide canvas
            if (_isEditBubbleVisible)
            {
                SIndicatorHidden("HoverLeave, Edit Bubble is visible");
                return;
            }
            if (mWriteableIndicatorCondition == WriteableIndicatorCondition.InputFocusOutDeviceRange)
            {
                SIndicatorAllInactiveVisible();
                return;
            }
            // Relies on the declared order of WriteableIndicatorCondition values, where conditions
            // at or above InputFocusedInDeviceRange count as focused in range.
            if (mWriteableIndicatorCondition >= WriteableIndicatorCondition.InputFocusedInDeviceRange)
            {
                //if global hover is on
                if (m_globalHoverEnabled)
                {
                    if (peneventlib_hover_inrange)
                    {
                        //Now prefer to use default configure
                        if (ShowSingleFocusedIndicatorOnly) //Always hide targetting indicator when Hover
                        {
                            SIndicatorAllInactiveVisible();
                        }
                        else
                        {
                            SIndicatorAwareHidden();
                        }

                    }
                    else
                    {
                        SIndicatorHidden("HoverLeaveStats, Global Enabled, peneventlib, not in range");

                    }
                }
                else
                {
                    if (ShowSingleFocusedIndicatorOnly)
                    {
                        SIndicatorAllInactiveVisible();
                    }
                    else
                    {
                        SIndicatorAwareHidden();
                    }
                }
            }
        }
        private void penmenu_SettingsItemClick(object sender, RoutedEventArgs e)
        {
            ShowSettingWindows(true);
        }
        private void penmenu_EraserItemClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                // Only the eraser tool turns EraserMode on. The inking, highlighter and text
                // editor handlers below only turn it off and change nothing else on the canvas.
                m_inkCanvas.EraserMode = true;
            }
        }
        private void penmenu_InkingToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }
        private void penmenu_HighlighterToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }
        private void penmenu_TextEditorToolClick(object sender, RoutedEventArgs e)
        {
            if (m_inkCanvas != null)
            {
                m_inkCanvas.EraserMode = false;
            }
        }

        private void penmenu_InkChange(object sender, RoutedEventArgs e)
        {
            // Reads the colour and thickness chosen in the pen menu. The colour is copied channel
            // by channel into a Windows.UI.Color, so alpha is kept.
            System.Windows.Media.Color PenColor = mPenMenuWindow._penMenu.CurrentInkColor;
            double PenThick = mPenMenuWindow._penMenu.CurrentThickness;
            Windows.UI.Color inkColor = Windows.UI.Color.FromArgb(PenColor.A, PenColor.R, PenColor.G, PenColor.B);

            var temporaryInkThickness = SettingsManager.Instance.Get<double>(SettingsKey.PenMenu_TemporaryInkThickness,
                     SettingsLocation.Processable);

            // Stores the choice as the current pen set named "Default" in the shared settings
            // instance.
            com.evritra.rallazo.pil.model.Settings.GetInstance().SetCurrentPenSet(inkColor, PenThick, "Default");
        }

        private void mPenMenuWindow_Cut(object sender, RoutedEventArgs e)
        {
            // The special copy-paste flag is true only when the language needs it and the target
            // is an Office text box or WordPad. With no target window, the flag is false. resetAll
            // runs after the command in cut, copy and paste.
            ActionControl.SendCut(InitWASettings.DoesLanguageUseSpecialCopyPaste() &&
                (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));

            resetAll();
        }

        private void mPenMenuWindow_Copy(object sender, RoutedEventArgs e)
        {
            ActionControl.SendCopy(InitWASettings.DoesLanguageUseSpecialCopyPaste() &&
                (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));

            resetAll();
        }

        private void mPenMenuWindow_Paste(object sender, RoutedEventArgs e)
        {
            ActionControl.SendPaste(InitWASettings.DoesLanguageUseSpecialCopyPaste() &&
                (_targetWindow != null && (_targetWindow.IsOfficeTextbox || _targetWindow.IsWordpad)));

            resetAll();
        }

        /// <summary>
        /// Restores the erased ink only when both the node list and its page creation time were
        /// saved. A new single-paragraph page is built with that time and set on the page
        /// controller.
        /// </summary>
        private void penmenu_UndoItemClick(object sender, RoutedEventArgs e)
        {
            if (mPenMenuWindow != null)
                mPenMenuWindow.UndoEnabled = false;

            if (mErasedInkList != null && mPageCreateTime != null)
            {
                Page page = new Page(mPageCreateTime, new WASingleParaLayout());
                page.AddNodeList(mErasedInkList);

                m_pageController.SetPage(page);

            }
            // Both saved values are cleared, so a second undo finds nothing and does not restore
            // the ink again.
            mErasedInkList = null;
            mPageCreateTime = null;
            if(mOnionSkinWindow != null)
                mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
            if (mPenMenuWindow != null)
            {
                mPenMenuWindow.EnableEraser(false);
                if (isOnionSkinEnabled())
                    mPenMenuWindow.UndoEnabled = false;
                // Settings are enabled from whether the page is empty after the restore.
                mPenMenuWindow.EnableSettingsIfCanvasIsHidden(m_pageController.IsPageEmpty());
            }
        }

        /// <summary>
        /// No menu is shown while the onion skin window is fullscreen. While the menu is shown, the
        /// tray's pen menu item is disabled; HidePenMenuWindow enables it again.
        /// </summary>
        private void ShowPenMenuWindow(bool userOpenedPenMenu = false)
        {
            if (mPenMenuWindow != null)
            {
                if (mOnionSkinWindow != null && mOnionSkinWindow.IsFullscreen)
                {
                    return;
                }

                mPenMenuWindow.Show(userOpenedPenMenu);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = false;
                }
            }
        }

        private void ShowPenMenuWindow(double xCoordinate, double yCoordinate, bool userOpenedPenMenu = false)
        {
            if (mPenMenuWindow != null)
            {
                // The opacity mask is removed before the fullscreen check, so it is removed even
                // when the menu is not shown.
                mPenMenuWindow.RemoveOpacityMask();

                if (mOnionSkinWindow != null && mOnionSkinWindow.IsFullscreen)
                {
                    return;
                }

                // The position is set before Show, and MovePenMenuWindowIfOffscreen then corrects
                // it from the same coordinates.
                mPenMenuWindow.Left = xCoordinate;
                mPenMenuWindow.Top = yCoordinate;

                // PenMenuWindow.Show() is necessary to show the PenMenuWindow.
                // all subsequent code in this method adjusts the PenMenuWindow.
                mPenMenuWindow.Show(userOpenedPenMenu);

                // We need to reposition if the penmenu is off screen
                MovePenMenuWindowIfOffscreen(xCoordinate, yCoordinate);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = false;
                }
            }
        }

        private void ShowPenMenuWindowFromSysTrayMenu(bool userOpenedPenMenu = false)
        {
            if (mPenMenuWindow != null)
            {
                if (mOnionSkinWindow != null && mOnionSkinWindow.IsFullscreen)
                {
                    return;
                }

                // Acts only when the menu is not visible yet, so a click on an open menu logs no
                // SysTray metric and does not call Show again.
                if (!mPenMenuWindow.IsVisible)
                {
                    // log the click for metrics
                    Metrics.DeviceMode dm = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(Metrics.ObjectName.SysTray.ToString(), dm);

                    mPenMenuWindow.Show(userOpenedPenMenu);

                    if (Menu_Item_PenMenu != null)
                    {
                        Menu_Item_PenMenu.Enabled = false;
                    }

                }
            }
        }

        /// <summary>
        /// Hide is called, and the tray item enabled, only when the menu exists and is visible.
        /// </summary>
        private void HidePenMenuWindow(bool userClosedPenMenu = false)
        {
            if (mPenMenuWindow != null && mPenMenuWindow.IsVisible)
            {
                mPenMenuWindow.Hide(userClosedPenMenu);

                if (Menu_Item_PenMenu != null)
                {
                    Menu_Item_PenMenu.Enabled = true;
                }
            }
        }

        /// <summary>
        /// Moves the menu up so its bottom stays inside the application window. Example: window top
        /// 100 and height 600 give a bottom of 700; a menu 200 tall at y 600 ends at 800, the
        /// offset is 100, and y becomes 500.
        /// </summary>
        private double AdjustPenMenuTopForApplicationWindow(double yCoordinate)
        {
            double adjustedYCoordinate = yCoordinate;

            double applicationWindowTop = ApplicationWindowRectangle.Top;
            double penMenuHeight = mPenMenuWindow.Height;
            double applicationWindowBottom = applicationWindowTop + ApplicationWindowRectangle.Height;
            double penMenuBottom = adjustedYCoordinate + penMenuHeight;
            double yCoordinateOffset = penMenuBottom - applicationWindowBottom;

            // if the penmenu's bottom extends beyond the application window (i.e. offsetYCoordinate > 0), adjust the y coordinate by the offset
            if (yCoordinateOffset > 0.0d)
            {
                adjustedYCoordinate -= yCoordinateOffset;
            }

            double height = 0d;
            if (mOnionSkinWindow != null)
                height = mOnionSkinWindow.ActualHeight;
            // The fallback gap below the window top is the onion skin window's height, but at
            // least 40.
            height = Math.Max(40.0d, height);
            // This happens when the menu is taller than the window. Example: a menu 800 tall at y
            // 600 in the window above gives y -100, which is above the top, so y becomes 100 + 40
            // = 140 when the onion skin is absent or shorter than 40.
            if (adjustedYCoordinate < applicationWindowTop)
            {
                adjustedYCoordinate = applicationWindowTop + height;
            }

            return adjustedYCoordinate;
        }

        /// <summary>
        /// The overflow on the right is computed from the original x. Example: window left 0 and
        /// width 1000, menu width 300, x 900 gives a right edge of 1200 and an offset of 200, so x
        /// becomes 700.
        /// </summary>
        private double AdjustPenMenuLeftForApplicationWindow(double xCoordinate)
        {
            double applicationWindowLeft = ApplicationWindowRectangle.Left;
            double applicationWindowRight = applicationWindowLeft + ApplicationWindowRectangle.Width;
            double penMenuWidth = mPenMenuWindow.Width;
            double penMenuRight = xCoordinate + penMenuWidth;
            double xCoordinateOffset = penMenuRight - applicationWindowRight;

            // The left clamp takes precedence. An x left of the window is set to the window's left
            // edge even if the menu then sticks out on the right.
            if (xCoordinate < applicationWindowLeft)
            {
                xCoordinate = applicationWindowLeft;
            }
            // if the penmenu's right extends beyond the application window (i.e. xCoordinateOffset > 0.0f), adjust the X coordinate by the offset.
            else if (xCoordinateOffset > 0.0d)
            {
                xCoordinate -= xCoordinateOffset;
            }
            return xCoordinate;
        }



        #region first run

        public bool FirstRun
        {
            // This is true after UserOptIn has shown the opt-in dialog.
            get { return firstRun; }
        }
        #endregion
        /// <summary>
        /// Returns true only if the dialog was accepted or an opt-in date was already recorded. A
        /// failed system check, a failed pointer-writing check, a declined or dismissed dialog, or
        /// an exception gives false. firstRun is set whenever the dialog is shown, whatever the
        /// answer.
        /// </summary>
        private bool UserOptIn(bool? AppRestarted)
        {
            bool? result = false;
            try
            {
                if (systeminfo == null)
                {
                    systeminfo = new SystemInfo();
                }
                if (InitWASettings.CheckEvritraSystem(this, systeminfo))
                {
                    if (InitWASettings.CheckDefaultPointerWriting(this, AppRestarted == true))
                    {
                        //check if the opt in has already been recorded
                        if (String.IsNullOrWhiteSpace(OptInWindow.GetOptInDate()))
                        {
                            //prompt the user that we are logging
                            OptInWindow dlg = new OptInWindow();
                            dlg.Owner = this;
                            dlg.Topmost = true;
                            // ShowDialog returns a nullable bool. Null counts as not accepted in
                            // the checks below.
                            result = dlg.ShowDialog();

                            if (result.HasValue && result == true)
                            {
                                //record it as non-autologin because user accepted again.
                                dlg.RecordOptInDate();
                            }
                            firstRun = true;
                        }
                        else
                        {
                            result = true;
                        }
                    }
                }

                // log a warning if the PrimaryScreenContainsPointer method fails. Do not attempt to restart app.
                if (!InitWASettings.PrimaryScreenContainsPointer())
                {
                    // A primary screen without a pen or touch pointer is only logged and does not
                    // change the result.
                    DesktopLogger.WriteLine("WARNING - PrimaryScreen does NOT seem to contain a pen or touch pointer!", new Exception("WARNING - PrimaryScreen"));
                }
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Error running optin", ex);
            }

            if (result.HasValue && result == true)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Observer callback for page node changes. It stops NodeRemoveTimer and updates the quote
        /// state before the early returns, so both happen on every call. Then it collects text
        /// lines, decides whether the ink is a drawing, and otherwise sends the newest text line to
        /// the OCR bubble.
        /// </summary>
        public async void NodeUpdated(List<Node> nodelist)
        {
            try
            {
                com.evritra.writeanywhere.Core.TimerManager.StopTimer(NodeRemoveTimer);

                DetermineIfTheLastWordIsAQuote(nodelist);

                if (m_isDrawing_recognitionInProgress)
                    return;

                List<com.evritra.rallazo.pil.nodes.TextLine> TextLineList = new List<com.evritra.rallazo.pil.nodes.TextLine>();

                foreach (Node node in nodelist)
                {
                    if (node is TextLine)
                    {
                        try
                        {
                            com.evritra.rallazo.pil.nodes.TextLine currentnode = node as com.evritra.rallazo.pil.nodes.TextLine;
                            TextLineList.Add(currentnode);

                            if (m_isDrawing)
                            {
                                if (ocrBubble != null)
                                {
                                    ocrBubble.IndicateDrawingInProgress(currentnode);
                                    // While drawing, the first text line is marked and the scan
                                    // stops, so the list may be partial. It is not used further,
                                    // because the drawing path returns below.
                                    break;
                                }
                            }
                        }
                        catch (Exception ex)
                        {
                        }
                    }
                }

                // target the older handwriting (UWP recognition) SDK instead of the default
                if (!m_isDrawing)
                {
                    // Drawing is detected only when the old UWP engine is selected and
                    // PILUtil.IsDrawing finds it. Recognition is turned off while m_isDrawing is
                    // true. This method does not reset m_isDrawing.
                    m_isDrawing = com.evritra.rallazo.pil.model.Settings.GetInstance().RecoEngine == com.evritra.rallazo.pil.model.RecoEngine.UWPOld && PILUtil.IsDrawing(TextLineList);

                    try
                    {
                        com.evritra.rallazo.pil.model.Settings.GetInstance().RecognitionEnalbed = !m_isDrawing;
                    }
                    catch
                    {
                    }
                }
                else
                {
                    if (ocrBubble != null)
                    {
                        if (ocrBubble.IsDrawingInProgress == true)
                        {
                            return;
                        }
                    }
                }
                if (m_isDrawing)
                {
                    return;
                }
                else
                {
                    if (TextLineList.Count > 0 && ocrBubble != null)
                    {
                        try
                        {
                            TextLine currenttextline = null;
                            // With several lines, the one with the largest timestamp wins. The
                            // comparison is strict, so with ties the first is kept. Example:
                            // timestamps 5, 9, 9 select the second line.
                            if (TextLineList.Count > 1)
                            {//takes out the latest textline to upload
                                long latesttime = 0;
                                foreach (TextLine tl in TextLineList)
                                {
                                    if (tl.GetTimeStamp() > latesttime)
                                    {
                                        latesttime = tl.GetTimeStamp();
                                        currenttextline = tl;
                                    }
                                }
                                // If no timestamp is above 0, no line is picked in the loop and
                                // the last line in the list is used.
                                if (currenttextline == null)
                                {
                                    currenttextline = TextLineList[TextLineList.Count - 1];
                                }
                            }
                            else
                            {
                                currenttextline = TextLineList[0];
                            }
                            ocrBubble.UpdateItemsUsingLine(currenttextline, enableOCRPreview, _textEndsWithQuote);
                        }
                        catch (InvalidOperationException x)
                        {
                            DesktopLogger.WriteLine("Caught InvalidOperationException from NodeUpdated: ", x);
                        }
                    }
                }
                
                return;
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Caught Unhandled exception from NodeUpdated: ", ex);
                return;
            }
            finally
            {
                // Runs on every exit, including the early returns and caught errors. When onion
                // skin is on, it re-enables the New Note button and hides the action center.
                if (isOnionSkinEnabled())
                {
                    mOnionSkinWindow.OnionSkinNewNote.IsEnabled = true;
                    OnionSkin_HideActionCenter();
                }

            }
        }


        /// <summary>
        /// False for a null list and for an empty one.
        /// </summary>
        private static bool ThereExistsAtLeastOneNode(List<Node> nodelist)
        {
            return nodelist != null && (nodelist.Count > 0);
        }

    }
}
