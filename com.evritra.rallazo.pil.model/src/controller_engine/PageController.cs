using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Threading;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.rallazo.pil.recognition_engine;

namespace com.evritra.rallazo.pil.controller_engine
{
    /// <summary>
    /// Keeps the current page: ink strokes are placed into words and lines by the page's layout,
    /// eraser strokes and deleted regions take strokes off, command strokes are read as gestures.
    /// Each observer is told of every change on the synchronization context it registered with, or
    /// at once when it gave none.
    /// </summary>
    public class PageController
    {
        private const double MIN_GESTURE_SIZE = 10;
        private const double MIN_ERASER_WIDTH = 10;

        private readonly List<KeyValuePair<PageUpdateObserver, SynchronizationContext>> m_observers = new List<KeyValuePair<PageUpdateObserver, SynchronizationContext>>();
        private Page m_page = new Page(new WASingleParaLayout());
        private bool m_autoPush = true;
        private StrokeNode m_crossStroke;

        public event Action<InkGesturePacket> OnNewCommandRecognized;

        /// <summary>
        /// Raised by releaseCurrentPageState with the page's words, unless auto-push was disabled
        /// since the page was cleared.
        /// </summary>
        public event Action<List<InkWord>> OnNewTextRecognized;

        /// <summary>
        /// Raised when releaseCurrentPageState, the page command that hands on the page's
        /// recognised words, has ended and the page is cleared.
        /// </summary>
        public event Action OnRecognitionPageCmdFinished;

        public bool IsAnnotationEnabled { get; set; }

        /// <summary>
        /// True from a strike-through on the page's ink until the next ink stroke or a clear.
        /// </summary>
        public bool IsStrikingThrough { get; private set; }

        public static List<CultureInfo> GetSupportedLanguages()
        {
            return HandwritingRecognizer.SupportedLanguages();
        }

        public static bool iSupportedLanguage(RecoLanguage language)
        {
            return GetSupportedLanguages().Exists(c => c.Name == language.ToString().Replace('_', '-'));
        }

        public void RegisterObserver(PageUpdateObserver observer, SynchronizationContext context)
        {
            m_observers.Add(new KeyValuePair<PageUpdateObserver, SynchronizationContext>(observer, context));
        }

        public void SetPage(Page page)
        {
            m_page = page;
            if (!IsPageEmpty())
            {
                List<Node> nodes = GetAllNodes();
                Notify(o => o.NodeAdded(nodes));
            }
            Notify(o => o.SetPageComplete());
        }

        public Page GetCurrentPage() { return m_page; }

        /// <summary>
        /// The layout and every line, word and stroke below it.
        /// </summary>
        public List<Node> GetAllNodes() { return m_page.Layout.Flatten(); }

        public bool IsPageEmpty() { return m_page.Layout.GetChildren().Count == 0; }

        /// <summary>
        /// Observers get the stroke, its word, its line and the layout.
        /// </summary>
        public void AddStrokeNode(StrokeNode node)
        {
            IsStrikingThrough = false;
            InkWord word = m_page.Layout.AddStroke(node);
            List<Node> nodes = new List<Node> { node, word, word.GetParent(), m_page.Layout };
            Notify(o => o.NodeAdded(nodes));
        }

        /// <summary>
        /// Reads a command stroke as a gesture and raises OnNewCommandRecognized: a closed loop is a
        /// lasso; a stroke bent at one corner is a chevron (down: a V, up: a ^), a return (down,
        /// then left) or a tab (up, then right); a flat stroke a strike-through the way it was drawn
        /// (right to left off the ink, a backspace while that gesture is enabled), an upright one a
        /// vertical line; a slanting straight stroke that crosses the one before it (the two legs of
        /// an X, drawn one after the other) is a BIG_X of both; the rest, and strokes under
        /// MIN_GESTURE_SIZE, are Undefined.
        /// </summary>
        public void AddStrokeNodeAsGesture(StrokeNode node)
        {
            Stroke stroke = node.GetStroke();
            BoundingRegion bounds = node.GetBoundingRegion();
            bool overInk = m_page.Layout.GetBoundingRegion().intersects(bounds);
            double width = bounds.getWidth(), height = bounds.getHeight(), size = Math.Max(width, height);
            int last = stroke.getPointCount() - 1;
            GestureType type = GestureType.Undefined, bent;
            if (last > 0 && size >= MIN_GESTURE_SIZE)
            {
                double dx = stroke.getX(last) - stroke.getX(0), dy = stroke.getY(last) - stroke.getY(0);
                if (stroke.getArcLength() > 2 * size && dx * dx + dy * dy < size * size / 16)
                {
                    type = GestureType.LASSO;
                }
                else if ((bent = ReadBentStroke(stroke, size)) != GestureType.Undefined)
                {
                    type = bent;
                }
                else if (height < width / 4)
                {
                    type = dx > 0 ? GestureType.STRIKETHROUGH_RIGHT
                        : !overInk && Settings.GetInstance().BackspaceGestureEnabled ? GestureType.BACKSPACE : GestureType.STRIKETHROUGH_LEFT;
                }
                else if (width < height / 4)
                {
                    type = GestureType.VERTICAL_LINE;
                }
            }
            List<StrokeNode> strokes = new List<StrokeNode> { node };
            if (type == GestureType.Undefined && size >= MIN_GESTURE_SIZE && m_crossStroke != null && Cross(m_crossStroke.GetStroke(), stroke))
            {
                type = GestureType.BIG_X;
                strokes.Insert(0, m_crossStroke);
            }
            m_crossStroke = (type == GestureType.Undefined && size >= MIN_GESTURE_SIZE) ? node : null;
            Action<InkGesturePacket> handler = OnNewCommandRecognized;
            if (handler != null)
            {
                handler(new InkGesturePacket(type, strokes, overInk, GetAllNodes().Contains(node)));
            }
        }

        /// <summary>
        /// Whether the lines joining the ends of the two strokes cross.
        /// </summary>
        private static bool Cross(Stroke a, Stroke b)
        {
            int lastA = a.getPointCount() - 1, lastB = b.getPointCount() - 1;
            double ax = a.getX(0), ay = a.getY(0), adx = a.getX(lastA) - ax, ady = a.getY(lastA) - ay;
            double bx = b.getX(0), by = b.getY(0), bdx = b.getX(lastB) - bx, bdy = b.getY(lastB) - by;
            double denominator = adx * bdy - ady * bdx;
            if (denominator == 0)
            {
                return false;
            }
            double t = ((bx - ax) * bdy - (by - ay) * bdx) / denominator, u = ((bx - ax) * ady - (by - ay) * adx) / denominator;
            return t >= 0 && t <= 1 && u >= 0 && u <= 1;
        }

        /// <summary>
        /// The gesture of a stroke whose two legs meet at the point farthest (a quarter of its size
        /// or more) from the line joining its ends, else Undefined.
        /// </summary>
        private static GestureType ReadBentStroke(Stroke stroke, double size)
        {
            int last = stroke.getPointCount() - 1, corner = 0;
            double x0 = stroke.getX(0), y0 = stroke.getY(0), cx = stroke.getX(last) - x0, cy = stroke.getY(last) - y0;
            double chord = Math.Max(Math.Sqrt(cx * cx + cy * cy), 1), bend = 0;
            for (int i = 1; i < last; i++)
            {
                double distance = Math.Abs(cx * (stroke.getY(i) - y0) - cy * (stroke.getX(i) - x0)) / chord;
                if (distance > bend)
                {
                    bend = distance;
                    corner = i;
                }
            }
            if (bend < size / 4)
            {
                return GestureType.Undefined;
            }
            double dx1 = stroke.getX(corner) - x0, dy1 = stroke.getY(corner) - y0;
            double dx2 = stroke.getX(last) - stroke.getX(corner), dy2 = stroke.getY(last) - stroke.getY(corner);
            if (dx1 * dx2 > 0 && Math.Abs(dy1) > Math.Abs(dx1) / 2 && Math.Abs(dy2) > Math.Abs(dx2) / 2 && dy1 * dy2 < 0)
            {
                return dy1 > 0 ? GestureType.STROKE_INSERT : GestureType.STROKE_INSERT_MODIFIER;
            }
            if (Math.Abs(dy1) > 2 * Math.Abs(dx1) && Math.Abs(dx2) > 2 * Math.Abs(dy2))
            {
                return dy1 > 0 && dx2 < 0 ? GestureType.RETURN_OVER_INK : dy1 < 0 && dx2 > 0 ? GestureType.TAB_OVER_INK : GestureType.Undefined;
            }
            return GestureType.Undefined;
        }

        /// <summary>
        /// A strike-through takes off the strokes its bounds cross.
        /// </summary>
        public void ProcessGesture(InkGesturePacket packet)
        {
            if (packet.GestureType == GestureType.STRIKETHROUGH_LEFT || packet.GestureType == GestureType.STRIKETHROUGH_RIGHT)
            {
                IsStrikingThrough = true;
                BoundingRegion line = new BoundingRegion();
                packet.StrokeCollection.ForEach(s => line.union(s.GetBoundingRegion()));
                RemoveStrokes(s => line.intersects(s.GetBoundingRegion()));
            }
        }

        /// <summary>
        /// Takes off every stroke that the eraser's path passes within half its pen width (at least
        /// MIN_ERASER_WIDTH) of; a pixel eraser takes off only the points it passes, and the pieces
        /// of two points or more left between them go back on the page as strokes of their own.
        /// </summary>
        public void OnErase(StrokeNode eraser)
        {
            Stroke path = eraser.GetStroke();
            double radius = Math.Max(path.pen.LineWidth, MIN_ERASER_WIDTH) / 2;
            List<StrokeNode> pieces = new List<StrokeNode>();
            RemoveStrokes(node =>
            {
                Stroke stroke = node.GetStroke();
                int[] hits = Enumerable.Range(0, stroke.getPointCount()).Where(i => IsNear(path, stroke.getX(i), stroke.getY(i), radius)).ToArray();
                int start = 0;
                foreach (int end in hits.Concat(new[] { stroke.getPointCount() }))
                {
                    if (hits.Length > 0 && path.InputMode == InputMode.PixelEraser && end - start > 1)
                    {
                        pieces.Add(new StrokeNode(new Stroke(stroke, start, end), false));
                    }
                    start = end + 1;
                }
                return hits.Length > 0;
            });
            pieces.ForEach(AddStrokeNode);
        }

        public void EndErase(StrokeNode eraser)
        {
            OnErase(eraser);
        }

        /// <summary>
        /// Takes off every stroke lying wholly inside the region.
        /// </summary>
        public void Delete(double left, double bottom, double top, double right)
        {
            RectF region = new RectF(left, top, right, bottom);
            RemoveStrokes(s => region.contains(s.GetBoundingRegion()));
        }

        /// <summary>
        /// Puts an empty page in place of the current one, which keeps its ink.
        /// </summary>
        public void ClearPage()
        {
            m_page = new Page(new WASingleParaLayout());
            m_autoPush = true;
            m_crossStroke = null;
            IsStrikingThrough = false;
            Notify(o => o.PageCleared());
        }

        public void disableAutoPush()
        {
            m_autoPush = false;
        }

        /// <summary>
        /// Hands the page's words to OnNewTextRecognized while auto-push is on, then clears the page
        /// and raises OnRecognitionPageCmdFinished.
        /// </summary>
        public void releaseCurrentPageState()
        {
            Action<List<InkWord>> textRecognized = OnNewTextRecognized;
            if (m_autoPush && !IsPageEmpty() && textRecognized != null)
            {
                textRecognized(m_page.Layout.GetWords());
            }
            ClearPage();
            Action finished = OnRecognitionPageCmdFinished;
            if (finished != null)
            {
                finished();
            }
        }

        private void RemoveStrokes(Func<StrokeNode, bool> which)
        {
            HashSet<Node> strokes = new HashSet<Node>(GetAllNodes().OfType<StrokeNode>().Where(which));
            if (strokes.Count > 0)
            {
                List<Node> nodes = m_page.Layout.RemoveStrokes(strokes);
                Notify(o => o.NodeRemoved(nodes));
            }
        }

        /// <summary>
        /// Whether (x, y) lies within radius of the path's polyline.
        /// </summary>
        private static bool IsNear(Stroke path, double x, double y, double radius)
        {
            for (int i = 0; i < path.getPointCount(); i++)
            {
                int j = Math.Max(i - 1, 0);
                double ax = path.getX(j), ay = path.getY(j), dx = path.getX(i) - ax, dy = path.getY(i) - ay;
                double length2 = dx * dx + dy * dy;
                double t = length2 > 0 ? Math.Max(0, Math.Min(1, ((x - ax) * dx + (y - ay) * dy) / length2)) : 0;
                double ex = ax + t * dx - x, ey = ay + t * dy - y;
                if (ex * ex + ey * ey <= radius * radius)
                {
                    return true;
                }
            }
            return false;
        }

        private void Notify(Action<PageUpdateObserver> call)
        {
            foreach (KeyValuePair<PageUpdateObserver, SynchronizationContext> observer in m_observers)
            {
                if (observer.Value == null)
                {
                    call(observer.Key);
                }
                else
                {
                    observer.Value.Post(state => call(observer.Key), null);
                }
            }
        }
    }
}
