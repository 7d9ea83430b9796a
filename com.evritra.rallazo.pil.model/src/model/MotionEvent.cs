namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// One pointer sample for the gesture detector: what happened, where, when (in milliseconds),
    /// how many pointers touch, and whether the pen's barrel button is held.
    /// </summary>
    public class MotionEvent
    {
        public enum SourceType { Pen, Finger, Mouse }

        public enum ActionType { Down, Move, Up }

        public MotionEvent(ActionType action, double x, double y, long eventTime, int pointerCount = 1, bool buttonPressed = false)
        {
            Action = action;
            X = x;
            Y = y;
            EventTime = eventTime;
            PointerCount = pointerCount;
            ButtonPressed = buttonPressed;
        }

        public ActionType Action { get; private set; }
        public double X { get; private set; }
        public double Y { get; private set; }
        public long EventTime { get; private set; }
        public int PointerCount { get; private set; }
        public bool ButtonPressed { get; private set; }
    }
}
