/*
 * Handles touch, pen and tap gestures for the main window. A two-finger double tap on the global
 * detector stores its location on penmenuTimer and starts it, and the tick then opens the pen
 * menu. A one-finger global tap inside a writable field shows all indicators as inactive. Canvas
 * single taps become simulated mouse clicks. Stroke-hold events move mStrokeHoldState between None
 * and Held and consume mPendingCommandGesture: a hold queues the current stroke as a gesture, a
 * cancel turns pending strokes back into ink, and a completion runs them as a command.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities;
using com.evritra.utilities.writeit.metrics;
using com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.dravavel;
using com.evritra.writeanywhere.view;
using ConstantsAndEnumerations = com.evritra.utilities.writeit.metrics.ConstantsAndEnumerations;
using Brushes = System.Windows.Media.Brushes;
using Point = Windows.Foundation.Point;

namespace com.evritra.writeanywhere.app
{
    /// <summary>
    /// Interaction logic for MainWindow.xaml
    /// </summary>
    public partial class MainWindow : Window, PageUpdateObserver
    {
        // tracks the state of hold (identical to the detector state)
        private enum StrokeHoldState { None, Held };

        private void penmenuTick(object sender, EventArgs e)
        {
            // Stopping the timer first makes each Start from the tap handler produce a single
            // tick.
            TimerManager.StopTimer(penmenuTimer);

            // The pen menu switches to text input mode while the onion-skin window is minimized,
            // otherwise to annotation mode if annotation is enabled, and otherwise it keeps its
            // current mode.
            if (null != mOnionSkinWindow && WindowState.Minimized == mOnionSkinWindow.WindowState)
            {
                ChangePenMenuToTextInputMode();
            }
            else if (isAnnotationEnabled)
            {
                ChangePenMenuToAnnotationMode();
            }

            // The two-finger double tap handler sets the Tag to a Windows.Foundation.Point
            // (aliased above), and that point is passed on without any scaling conversion.
            if (penmenuTimer.Tag != null && penmenuTimer.Tag is Point)
            {
                Point point = (Point)penmenuTimer.Tag;

                // The metric is logged only when the menu window exists and is hidden, so it
                // counts openings rather than repeat shows.
                if (null != mPenMenuWindow && !mPenMenuWindow.IsVisible)
                {
                    var mode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(
                        ConstantsAndEnumerations.Metrics.ObjectName.AppPanel_SwitchToAnnotationInput.ToString(),
                        mode);
                }

                ShowPenMenuWindow(point.X, point.Y, userOpenedPenMenu: true);
            }
            else
            {
                // Exceptions from the native cursor calls are swallowed so the menu can still open
                // from the WinForms cursor position below.
                var cursorPos = new Native.POINT() { X = 0, Y = 0 };
                var physicalCursorPos = new Native.POINT() { X = 0, Y = 0 };
                try
                {
                    Native.GetCursorPos(out cursorPos);
                    Native.GetPhysicalCursorPos(out physicalCursorPos);
                }
                catch { }
                // This is the fallback path when no tap point was stored: it starts from the raw
                // screen cursor position in pixels.
                double x = System.Windows.Forms.Cursor.Position.X;
                double y = System.Windows.Forms.Cursor.Position.Y;

                // Metro-style processes and the mail app use the Metro scale conversion, and all
                // other processes use DPI conversion.
                if (this.isActiveProcessMetro ||
                    IsMetroMailApp())
                {
                    x = ScalingHelper.getInstance().MetroValueConvert(x);
                    y = ScalingHelper.getInstance().MetroValueConvert(y);
                }
                else
                {
                    x = ScalingHelper.getInstance().DPIValueConvert(x);
                    y = ScalingHelper.getInstance().DPIValueConvert(y);
                }

                if (null != mPenMenuWindow && !mPenMenuWindow.IsVisible)
                {
                    var mode = Metrics.GetCurrentDeviceMode();
                    WRITEitMetricsManager.Instance.LogObjectClick(
                        ConstantsAndEnumerations.Metrics.ObjectName.AppPanel_SwitchToAnnotationInput.ToString(),
                        mode);
                }

                ShowPenMenuWindow(x, y, userOpenedPenMenu: true);
            }

            // Clearing the Tag means a later tick without a fresh double tap falls back to the
            // cursor position.
            penmenuTimer.Tag = null;
        }

        /// <summary>
        /// Finds the writable indicator containing the touch point and stores its index and the
        /// indicator in fields. It shows only that indicator on touch down, and it clears the last
        /// active indicator when the list is null or empty. The text-convert timeout is refreshed
        /// in every case, even with a null indicator.
        /// </summary>
        async private System.Threading.Tasks.Task TouchDownActiveWriteableIndicatorEnablement(com.evritra.utilities.LinearInterpolation.Point point)
        {
            // let's see if the tap is inside any of the writable areas
            if (null != _writeableCanvasIndicators
                && 0 < _writeableCanvasIndicators.Count)
            {
                _writableIndicatorIndex_AutomationElementBased = WriteableIndicator.GetActiveRectangleIndicator(point, _writeableCanvasIndicators, out _lastActiveWriteableIndicator);
                if (null != _lastActiveWriteableIndicator)
                {
                    SIndicatorSingleVisible(RebuildAction.TouchDown);
                }
            }
            else
            {
                _lastActiveWriteableIndicator = null;
            }
            // Handle the situation after, the indicator positions have been changed due to keyboard operations.
            RefreshTextConvertTimeout(_lastActiveWriteableIndicator);
        }

        /// <summary>
        /// This function is to remove the overlapped indicators
        /// </summary>
        /// <param name="writeableCanvasIndicators">indicator collection</param>
        async public System.Threading.Tasks.Task RemoveSmallerOverlappedIndicators(List<WriteableIndicator> writeableCanvasIndicators)
        {

            // Every pair is compared once. When two rectangles intersect, whichever one isSmaller
            // reports as smaller is marked. For example, with A overlapping B and A smaller, only
            // A is marked. The marks are OR-ed, so an indicator stays marked even if the larger
            // one it overlaps is later marked as well.
            bool[] isRemoved = new bool[writeableCanvasIndicators.Count];
            // With an empty list, Count-1 is -1 and no pair is checked, and the removal loop below
            // also does nothing.
            for (int i = 0; i < writeableCanvasIndicators.Count-1; i++)
                for (int j = i + 1; j < writeableCanvasIndicators.Count; j++)
                {
                    if (writeableCanvasIndicators[i].Rectangle.IntersectsWith(writeableCanvasIndicators[j].Rectangle))
                    {
                        isRemoved[i] = isRemoved[i] || WriteableIndicator.isSmaller(writeableCanvasIndicators[i], writeableCanvasIndicators[j]);
                        isRemoved[j] = isRemoved[j] || WriteableIndicator.isSmaller(writeableCanvasIndicators[j], writeableCanvasIndicators[i]);
                    }
                }

            // Removing from the end keeps the remaining indices aligned with isRemoved.
            for (int i = writeableCanvasIndicators.Count-1; i >=0; i--)
            {
                if (isRemoved[i])
                {
                    writeableCanvasIndicators.RemoveAt(i);
                }
            }
            // The caller's list has already been changed in place before this short yield.
            await System.Threading.Tasks.Task.Delay(1);
            return;
        }



        /// <summary>
        /// Global tap detection event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tapData">Contains # of fingers and count</param>
        private void mGlobalGestureDetector_onTap(object sender, TapData tapData)
        {
            // TapDegree is the finger count and TapCount is the number of repeated taps.
            DesktopLogger.WriteLine("Tap detector detected " + tapData.TapDegree + "-finger tap, " + tapData.TapCount + " time(s).");
            if (tapData.TapDegree == 1)
            {
                // One-finger taps are acted on only while the inky receiver condition is on.
                if (WriteableIndicatorCondition.InkyReceiverOn != this.mWriteableIndicatorCondition)
                {
                    return;
                }
                // let's see if the tap is inside any of the writable areas
                foreach (var indicator in _writeableCanvasIndicators)
                {
                    DesktopLogger.WriteLine("Testing for global tap at " + tapData.Location.ToString() +  " is inside field " + indicator.Rectangle.Left + ", " + indicator.Rectangle.Top + ", " + indicator.Rectangle.Right + ", " + indicator.Rectangle.Bottom);

                    // Only the first field containing the tap matters: all indicators are shown
                    // inactive, the hide timer restarts, and the loop stops.
                    if (indicator.Rectangle.Contains(tapData.Location))
                    {
                        SIndicatorAllInactiveVisible(RebuildAction.Unknown);
                        TimerManager.RefreshTimer(mIndicatorHideTimer);
                        break;
                    }
                }
            }


            // A two-finger double tap defers opening the menu to penmenuTick, which reads this
            // location from the Tag.
            if (tapData.TapDegree == 2 && tapData.TapCount == 2 && null != penmenuTimer)
            {
                penmenuTimer.Tag = new Point(tapData.Location.X, tapData.Location.Y);
                penmenuTimer.Start(); 
            }
        }

        /// <summary>
        /// Hold completed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCanvasGestureDetector_onHoldCompleted(object sender, MotionEvent e)
        {
            // This handler only logs.
            DesktopLogger.WriteLine("gesture detector: hold completed");
        }

        /// <summary>
        /// Hold event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCanvasGestureDetector_onHold(object sender, MotionEvent e)
        {
            // This handler only logs, and the stroke-hold handlers below do the real hold work.
            DesktopLogger.WriteLine("gesture detector: hold");
        }

        /// <summary>
        /// Tap detection event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="tapData">Contains # of fingers and count</param>
        private void mCanvasGestureDetector_onTap(object sender, TapData tapData)
        {
            // ignore tap with other number of fingers  
            if ((1 != tapData.TapDegree) || (1 != tapData.TapCount)) return;

            // Only single one-finger taps reach this point.
            System.Windows.Point tapLocation = tapData.Location;
            // Without the pen barrel button, the tap is passed through as a left click, but only
            // when the page holds no ink and the edit bubble is hidden.
            if (false == tapData.PenButtonPressed)
            {
                // left button
                bool isEditBubbleVisibile = (_editBubble != null && _isEditBubbleVisible);
                if (m_pageController.IsPageEmpty() && !isEditBubbleVisibile)
                {
                    DesktopLogger.WriteLine("single tap: (" + tapLocation.X + ", " + tapLocation.Y + ")");
                    if (isOnionSkinEnabled())
                    {
                        DesktopLogger.WriteLine("Ignore single tap on OnionSkin");
                        return;
                    }
                    // The click is simulated at integer-rounded tap coordinates, and the page is
                    // cleared afterwards.
                    MouseTouchHelper.simulateMouseLeftClick(Util.intConvert(tapLocation.X), Util.intConvert(tapLocation.Y));
                    m_pageController.ClearPage();
                }
            }
            else
            {
                // right button
                if (isOnionSkinEnabled())
                {
                    DesktopLogger.WriteLine("Ignore single right tap on OnionSkin");
                    return;
                }
                // With the barrel button pressed, a right click is sent even if the page has ink,
                // and the page is then cleared.
                MouseTouchHelper.simulateMouseRightClick(Util.intConvert(tapLocation.X), Util.intConvert(tapLocation.Y));
                m_pageController.ClearPage();
            }
        }

        /// <summary>
        /// Stroke Hold event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCanvasGestureDetector_onStrokeHold(object sender, MotionEvent e)
        {
            // A hold is followed by either a canceled or a completed event, and both reset the
            // state to None.
            DesktopLogger.WriteLine("onStrokeHold");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.Held;

                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.InputMode)
                {
                    // The builder's current points are taken and cleared here, so the held stroke
                    // is handed to the page controller as a gesture and not as ink.
                    StrokeNode stroke = m_strokeBuilder.GetCurrentPointsAsStroke(true/*shouldClear*/);                 
                    m_pageController.AddStrokeNodeAsGesture(stroke);
                }
            }
        }

        /// <summary>
        /// Stroke Hold Canceled event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCanvasGestureDetector_onStrokeHoldCanceled(object sender, MotionEvent e)
        {
            // Cancelling means the hold was not a command, so the pending strokes are treated as
            // ordinary ink.
            DesktopLogger.WriteLine("onStrokeHoldCanceled");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.None;
                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.InputMode)
                {
                    // The OCR bubble is reset only when the page holds no ink.
                    if (m_pageController.IsPageEmpty())
                    {
                        ResetOCRBubble(true);
                    }

                    // The builder is not cleared here, unlike in the hold handler, so the current
                    // points stay in it while the stroke is reported as ink.
                    StrokeNode stroke = m_strokeBuilder.GetCurrentPointsAsStroke(false/*shouldClear*/);
                    m_inkCanvas.NotifyStrokeIsInterpretedAsInk(stroke);

                    if (null != mPendingCommandGesture)
                    {
                        // Each pending stroke whose ID differs from the current stroke has its
                        // input mode reset to Unknown, is reported to the canvas as ink, and is
                        // added to the page model.
                        foreach (var sn in mPendingCommandGesture.StrokeCollection)
                        {
                            //it may happen that mPendingCommandGesture contains the last stroke (canceled stroke hold)
                            //so its better to check if the node id is the same and skip any handling of such thing
                            if (sn.GetID() != stroke.GetID())
                            {
                                // interpret this pen sample as ink.
                                sn.GetStroke().InputMode = InputMode.Unknown;
                                m_inkCanvas.NotifyStrokeIsInterpretedAsInk(sn);
                                // add the stroke to the page model
                                m_pageController.AddStrokeNode(sn);
                            }
                        }
                    }
                    // The pending gesture is dropped whether or not it existed, so it cannot be
                    // replayed later.
                    mPendingCommandGesture = null;
                }
            }
        }

        /// <summary>
        /// Stroke Hold Completed event handler
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void mCanvasGestureDetector_onStrokeHoldCompleted(object sender, MotionEvent e)
        {
            // A completed hold confirms the pending strokes as a command gesture.
            DesktopLogger.WriteLine("onStrokeHoldCompleted");
            if (mGesturesEnabled)
            {
                mStrokeHoldState = StrokeHoldState.None;

                if (mCommandGestureDisambiguationMode == CommandGestureDisambiguationMode.InputMode)
                {
                    // The field is passed as it stands, which can be null when nothing was queued,
                    // and it is cleared afterwards so the same command is not handled twice.
                    HandleCommand(mPendingCommandGesture);

                    mPendingCommandGesture = null;
                }
            }
        }
    }
}
