using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.gesture
{
    public enum GestureType
    {
        NONE, Undefined, LASSO, STRIKETHROUGH_LEFT, STRIKETHROUGH_RIGHT, BIG_X, RETURN_OVER_INK, TAB_OVER_INK,
        STROKE_INSERT, STROKE_INSERT_MODIFIER, VERTICAL_LINE, BACKSPACE, GESTURE_UNDO, SelectText,
        HorizontalStrikethroughNormal, HorizontalStrikethroughFast, EraseAll, SpaceGesture, NewLineGesture,
        DeleteGesture, Tab, ParagraphRecognized, OverInkParagraphRecognized
    }

    /// <summary>
    /// A gesture read from command strokes: whether it was drawn over the page's ink, and whether
    /// its strokes are also on the page as ink.
    /// </summary>
    public class InkGesturePacket
    {
        public InkGesturePacket(GestureType gestureType, List<StrokeNode> strokes, bool overInk, bool duplicateInkStrokes)
        {
            GestureType = gestureType;
            StrokeCollection = strokes;
            OverInk = overInk;
            DuplicateInkStrokes = duplicateInkStrokes;
        }

        public GestureType GestureType { get; private set; }
        public List<StrokeNode> StrokeCollection { get; private set; }
        public bool OverInk { get; private set; }
        public bool DuplicateInkStrokes { get; private set; }
    }
}
