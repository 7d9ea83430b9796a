using System;
using System.Windows;
using com.evritra.rallazo.pil.model;

namespace com.evritra.rallazo.pil.gesture
{
    /// <summary>
    /// A tap: where it went down, how many taps in a row it ends, with how many fingers, and whether
    /// the pen's barrel button was held.
    /// </summary>
    public class TapData
    {
        public TapData(Point location, int tapCount, int tapDegree, bool penButtonPressed)
        {
            Location = location;
            TapCount = tapCount;
            TapDegree = tapDegree;
            PenButtonPressed = penButtonPressed;
        }

        public Point Location { get; private set; }
        public int TapCount { get; private set; }
        public int TapDegree { get; private set; }
        public bool PenButtonPressed { get; private set; }
    }

    /// <summary>
    /// Reads taps, holds and stroke holds from the motion events of one touch, with the thresholds
    /// held in Settings. Times are the events' own, so a hold is seen at the first event after its
    /// time has passed.
    /// </summary>
    public class MotionGestureDetector
    {
        [Flags]
        public enum GestureType { TAP = 1, HOLD = 2, STROKE_HOLD = 4 }

        public GestureType EnabledGestures { get; set; }

        public event EventHandler<TapData> onTap;
        public event EventHandler<MotionEvent> onHold;
        public event EventHandler<MotionEvent> onHoldCompleted;
        public event EventHandler<MotionEvent> onStrokeHold;
        public event EventHandler<MotionEvent> onStrokeHoldCanceled;
        public event EventHandler<MotionEvent> onStrokeHoldCompleted;

        private MotionEvent m_down, m_last, m_still, m_lastTap;
        private double m_length;
        private int m_degree, m_tapCount;
        private bool m_held, m_strokeHeld;

        /// <summary>
        /// A touch is a stroke once its path is StrokeHoldStrokeLengthSquaredMinimum long (squared).
        /// One that is not, lasting HoldTimerThresholdMilliseconds, is a hold; lifted within
        /// TapTimerThresholdMilliseconds, a tap, which adds to the taps before it when it goes down
        /// within MultiTapTimerThresholdMilliseconds and MultiTapMovementThreshold of the last one.
        /// A stroke that stays within StrokeHoldDistanceSquaredThreshold (squared) of a point for
        /// StrokeHoldTimerThresholdMilliseconds is held until it moves on (canceled) or is lifted
        /// (completed).
        /// </summary>
        public void onTouchEvent(MotionEvent e)
        {
            Settings settings = Settings.GetInstance();
            if (e.Action == MotionEvent.ActionType.Down)
            {
                m_down = m_last = m_still = e;
                m_length = 0;
                m_degree = e.PointerCount;
                m_held = m_strokeHeld = false;
                return;
            }
            if (m_down == null)
            {
                return;
            }
            m_length += Math.Sqrt(Distance2(m_last, e));
            m_last = e;
            m_degree = Math.Max(m_degree, e.PointerCount);
            bool isStroke = m_length * m_length >= settings.StrokeHoldStrokeLengthSquaredMinimum;
            if (Distance2(m_still, e) > settings.StrokeHoldDistanceSquaredThreshold)
            {
                m_still = e;
                if (m_strokeHeld)
                {
                    m_strokeHeld = false;
                    EventHandler<MotionEvent> strokeHoldCanceled = onStrokeHoldCanceled;
                    if (strokeHoldCanceled != null)
                    {
                        strokeHoldCanceled(this, e);
                    }
                }
            }
            if (e.Action == MotionEvent.ActionType.Move)
            {
                if (!isStroke && !m_held && IsEnabled(GestureType.HOLD) && e.EventTime - m_down.EventTime >= settings.HoldTimerThresholdMilliseconds)
                {
                    m_held = true;
                    EventHandler<MotionEvent> hold = onHold;
                    if (hold != null)
                    {
                        hold(this, e);
                    }
                }
                else if (isStroke && !m_strokeHeld && IsEnabled(GestureType.STROKE_HOLD) && e.EventTime - m_still.EventTime >= settings.StrokeHoldTimerThresholdMilliseconds)
                {
                    m_strokeHeld = true;
                    EventHandler<MotionEvent> strokeHold = onStrokeHold;
                    if (strokeHold != null)
                    {
                        strokeHold(this, e);
                    }
                }
                return;
            }
            // A pen resting still sends no moves: its stroke hold is seen when it is lifted.
            if (isStroke && !m_strokeHeld && IsEnabled(GestureType.STROKE_HOLD) && e.EventTime - m_still.EventTime >= settings.StrokeHoldTimerThresholdMilliseconds)
            {
                m_strokeHeld = true;
                EventHandler<MotionEvent> strokeHold = onStrokeHold;
                if (strokeHold != null)
                {
                    strokeHold(this, e);
                }
            }
            bool isTap = !isStroke && !m_held && !m_strokeHeld && IsEnabled(GestureType.TAP) && e.EventTime - m_down.EventTime <= settings.TapTimerThresholdMilliseconds;
            if (m_held)
            {
                EventHandler<MotionEvent> holdCompleted = onHoldCompleted;
                if (holdCompleted != null)
                {
                    holdCompleted(this, e);
                }
            }
            else if (m_strokeHeld)
            {
                EventHandler<MotionEvent> strokeHoldCompleted = onStrokeHoldCompleted;
                if (strokeHoldCompleted != null)
                {
                    strokeHoldCompleted(this, e);
                }
            }
            else if (isTap)
            {
                bool again = m_lastTap != null && m_down.EventTime - m_lastTap.EventTime <= settings.MultiTapTimerThresholdMilliseconds
                    && Distance2(m_lastTap, m_down) <= settings.MultiTapMovementThreshold * settings.MultiTapMovementThreshold;
                m_tapCount = again ? m_tapCount + 1 : 1;
                EventHandler<TapData> tap = onTap;
                if (tap != null)
                {
                    tap(this, new TapData(new Point(m_down.X, m_down.Y), m_tapCount, m_degree, m_down.ButtonPressed || e.ButtonPressed));
                }
            }
            m_lastTap = isTap ? e : null;
            m_down = null;
        }

        private bool IsEnabled(GestureType gesture)
        {
            return (EnabledGestures & gesture) != 0;
        }

        private static double Distance2(MotionEvent a, MotionEvent b)
        {
            return (a.X - b.X) * (a.X - b.X) + (a.Y - b.Y) * (a.Y - b.Y);
        }
    }
}
