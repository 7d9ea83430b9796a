using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;
using com.evritra.rallazo.pil.controller_engine;
using com.evritra.rallazo.pil.gesture;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.utilities.Resources.Strings;
using InputMode = com.evritra.rallazo.pil.model.InputMode;
using Page = com.evritra.rallazo.pil.model.Page;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// The ink surface over the screen. Pen, touch and mouse input is built into strokes by the
    /// StrokeBuilder and shown to the GestureDetector; the stroke being drawn comes back from the
    /// builder, and the page's ink from the PageController, as nodes that the renderers draw into
    /// WAVisualHost. Node coordinates are canvas coordinates plus the canvas margin.
    /// </summary>
    public class WAInkCanvas : Canvas, PageUpdateObserver, IDisposable
    {
        private const int MouseId = -1;

        private readonly PageController m_pageController;
        private readonly StrokeBuilder m_strokeBuilder;
        private readonly SynchronizationContext m_context;
        private readonly StrokeRenderer m_strokeRenderer = new StrokeRenderer(Zorder.Ink);
        private readonly List<BaseRenderer> m_renderers;
        private readonly HashSet<int> m_touches = new HashSet<int>();
        private readonly TextBlock m_blankCanvasMessage = new TextBlock
        {
            Text = Resource.BlankCanvasMessage,
            FontSize = 28,
            Foreground = Brushes.Gray,
            IsHitTestVisible = false
        };
        private readonly Rectangle m_cropRectangle = new Rectangle
        {
            Stroke = Brushes.Gray,
            StrokeDashArray = new DoubleCollection { 4, 4 },
            IsHitTestVisible = false
        };
        private MotionGestureDetector m_gestureDetector;
        private bool m_cropMode;
        private bool m_cropping;
        private bool m_tapped;
        private int? m_device;
        private StrokePoint m_cropStart;
        private StrokePoint m_lastPoint;
        private int m_lastTime;
        private StrokeNode m_liveNode;

        /// <summary>
        /// Registers with the page controller, whose notices come on the caller's synchronization
        /// context, and with the stroke builder, which tells of the stroke being drawn at once.
        /// </summary>
        public WAInkCanvas(PageController pageController, StrokeBuilder strokeBuilder)
        {
            m_pageController = pageController;
            m_strokeBuilder = strokeBuilder;
            m_context = SynchronizationContext.Current;
            GesturesEnabled = true;
            // The window is layered: Windows passes input through its fully transparent pixels, so
            // the background is all but invisible rather than transparent, and the whole canvas takes input.
            Background = new SolidColorBrush(Colors.White) { Opacity = 0.01 };
            Stylus.SetIsPressAndHoldEnabled(this, false);
            Stylus.SetIsFlicksEnabled(this, false);
            WAVisualHost = new WAVisualHost();
            Children.Add(WAVisualHost);

            List<BaseRenderer> renderers = new List<BaseRenderer> { m_strokeRenderer };
            // Word and line outlines are drawn only for a developer running under a debugger.
            if (Debugger.IsAttached)
            {
                renderers.Add(new DebugRenderer(Zorder.Debug));
            }
            m_renderers = renderers.OrderBy(r => r.Order).ToList();

            pageController.RegisterObserver(this, m_context);
            strokeBuilder.RegisterPageUpdateObserver(this);
        }

        public WAVisualHost WAVisualHost { get; private set; }

        /// <summary>
        /// Strokes erase the strokes they pass over instead of writing; so does a pen's eraser end.
        /// </summary>
        public bool EraserMode { get; set; }

        /// <summary>
        /// With the pen's barrel button held, a stroke is read as a command gesture while this is on.
        /// </summary>
        public bool GesturesEnabled { get; set; }

        /// <summary>
        /// The next drag marks out a rectangle instead of writing: when it ends, crop mode goes off
        /// and CropRectangleSelected gets the rectangle in node coordinates.
        /// </summary>
        public bool CropMode
        {
            get { return m_cropMode; }
            set
            {
                m_cropMode = value;
                Cursor = value ? Cursors.Cross : null;
            }
        }

        public event Action<Rect> CropRectangleSelected;

        /// <summary>
        /// Is told of every touch on the canvas (down, moves and up, in node coordinates), before the
        /// stroke it drew is collected; a tap that the detector's owner took as a click (clearing the
        /// page for it) leaves no dot behind.
        /// </summary>
        public MotionGestureDetector GestureDetector
        {
            get { return m_gestureDetector; }
            set
            {
                if (m_gestureDetector != null)
                {
                    m_gestureDetector.onTap -= GestureDetector_onTap;
                }
                m_gestureDetector = value;
                if (m_gestureDetector != null)
                {
                    m_gestureDetector.onTap += GestureDetector_onTap;
                }
            }
        }

        public void ShowBlankCanvasMessage()
        {
            if (!Children.Contains(m_blankCanvasMessage))
            {
                Children.Add(m_blankCanvasMessage);
            }
            PlaceBlankCanvasMessage();
        }

        public void HideBlankCanvasMessage()
        {
            Children.Remove(m_blankCanvasMessage);
        }

        /// <summary>
        /// The strokes of a gesture waiting to be carried out are drawn as a command until NodeRemoved
        /// takes them off or NotifyStrokeIsInterpretedAsInk gives them back as ink. A stroke still
        /// being drawn is part of the gesture: it is drawn so too, and not collected when it ends.
        /// </summary>
        public void NotifyStrokesAreInterpretedAsCommand(List<StrokeNode> strokes, GestureType gestureType)
        {
            strokes.ForEach(node => m_strokeRenderer.SetInterpretedAsCommand(node, true, this));
            if (m_strokeBuilder.IsBuilding && m_liveNode != null)
            {
                m_strokeRenderer.SetInterpretedAsCommand(m_liveNode, true, this);
                m_strokeBuilder.InputMode = InputMode.Unknown;
            }
        }

        public void NotifyStrokeIsInterpretedAsInk(StrokeNode node)
        {
            m_strokeRenderer.SetInterpretedAsCommand(node, false, this);
        }

        public void NodeAdded(List<Node> nodelist)
        {
            foreach (StrokeNode node in nodelist.OfType<StrokeNode>().Where(n => n.IsBuilding))
            {
                m_liveNode = node;
            }
            Render(nodelist, (renderer, node) => renderer.AddGraphicElement(node, this));
        }

        public void NodeUpdated(List<Node> nodelist)
        {
            Render(nodelist, (renderer, node) => renderer.AddGraphicElement(node, this));
        }

        public void NodeRemoved(List<Node> nodelist)
        {
            Render(nodelist, (renderer, node) => renderer.RemoveGraphicElement(node, this));
        }

        public void PageCleared()
        {
            m_renderers.ForEach(renderer => renderer.Clear(this));
        }

        public void SetPageComplete()
        {
        }

        public void Dispose()
        {
            m_strokeBuilder.UnRegisterPageUpdateObserver();
            GestureDetector = null;
            PageCleared();
        }

        private void Render(List<Node> nodelist, Action<BaseRenderer, Node> render)
        {
            foreach (Node node in nodelist)
            {
                m_renderers.ForEach(renderer => render(renderer, node));
            }
        }

        protected override void OnRenderSizeChanged(SizeChangedInfo sizeInfo)
        {
            base.OnRenderSizeChanged(sizeInfo);
            PlaceBlankCanvasMessage();
        }

        /// <summary>
        /// Pen and finger input, which reaches the window as pointer messages while WPF's tablet
        /// support is off: a contact going down, moving or lifted, at a point on the screen in device
        /// pixels, with the pen's eraser end (inverted) and barrel button, and its pressure.
        /// </summary>
        public void PointerInput(int id, bool finger, MotionEvent.ActionType action, bool inverted, bool button, Point screenPoint, double pressure, int time)
        {
            Point point = PointFromScreen(screenPoint);
            List<StrokePoint> points = new List<StrokePoint> { PagePoint(point.X, point.Y, pressure, time) };
            if (action == MotionEvent.ActionType.Down)
            {
                if (finger)
                {
                    m_touches.Add(id);
                }
                Down(id, finger ? MotionEvent.SourceType.Finger : MotionEvent.SourceType.Pen, inverted, button, points, time);
            }
            else if (action == MotionEvent.ActionType.Move)
            {
                Move(id, points, time, button);
            }
            else
            {
                Up(id, points, time, button);
                m_touches.Remove(id);
            }
        }

        /// <summary>Ends the stroke of a pen or finger that the window lost before it was lifted.</summary>
        public void PointerLost(int id)
        {
            Abandon(id);
            m_touches.Remove(id);
        }

        // Mouse events that WPF raises for a pen or a finger carry its stylus device and are left out.
        protected override void OnMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonDown(e);
            if (e.StylusDevice == null && Down(MouseId, MotionEvent.SourceType.Mouse, false, false, PagePoints(e), e.Timestamp))
            {
                CaptureMouse();
            }
        }

        protected override void OnMouseMove(MouseEventArgs e)
        {
            base.OnMouseMove(e);
            if (e.StylusDevice == null)
            {
                Move(MouseId, PagePoints(e), e.Timestamp, false);
            }
        }

        protected override void OnMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnMouseLeftButtonUp(e);
            if (e.StylusDevice == null && Up(MouseId, PagePoints(e), e.Timestamp, false))
            {
                ReleaseMouseCapture();
            }
        }

        protected override void OnLostMouseCapture(MouseEventArgs e)
        {
            base.OnLostMouseCapture(e);
            Abandon(MouseId);
        }

        /// <summary>
        /// Starts a stroke (or a crop) unless one is going on; a second finger only counts as a
        /// pointer for the gesture detector. Returns whether the device now draws.
        /// </summary>
        private bool Down(int device, MotionEvent.SourceType source, bool inverted, bool button, List<StrokePoint> points, int time)
        {
            if (m_device != null || points.Count == 0)
            {
                return false;
            }
            m_device = device;
            HideBlankCanvasMessage();
            Remember(points, time);
            m_cropping = CropMode;
            if (m_cropping)
            {
                m_cropStart = m_lastPoint;
                Children.Add(m_cropRectangle);
                PlaceCropRectangle();
                return true;
            }
            InputMode mode = (EraserMode || inverted) ? InputMode.StrokeEraser : (GesturesEnabled && button) ? InputMode.Command : InputMode.Ink;
            m_strokeBuilder.StartStroke(source, mode, points[0]);
            points.Skip(1).ToList().ForEach(point => m_strokeBuilder.AddStrokePoint(point));
            Gesture(MotionEvent.ActionType.Down, button);
            return true;
        }

        private void Move(int device, List<StrokePoint> points, int time, bool button)
        {
            if (m_device != device || points.Count == 0)
            {
                return;
            }
            Remember(points, time);
            if (m_cropping)
            {
                PlaceCropRectangle();
                return;
            }
            points.ForEach(point => m_strokeBuilder.AddStrokePoint(point));
            Gesture(MotionEvent.ActionType.Move, button);
        }

        /// <summary>
        /// Ends the device's stroke: the gesture detector hears of it before the builder collects
        /// it, and the stroke's live drawing goes once the page's notices of it have been drawn.
        /// </summary>
        private bool Up(int device, List<StrokePoint> points, int time, bool button)
        {
            if (m_device != device)
            {
                return false;
            }
            m_device = null;
            if (points.Count > 0)
            {
                Remember(points, time);
            }
            if (m_cropping)
            {
                m_cropping = false;
                Children.Remove(m_cropRectangle);
                CropMode = false;
                Rect rect = new Rect(new Point(m_cropStart.X, m_cropStart.Y), new Point(m_lastPoint.X, m_lastPoint.Y));
                if (CropRectangleSelected != null && rect.Width > 0 && rect.Height > 0)
                {
                    CropRectangleSelected(rect);
                }
                return true;
            }
            points.Take(points.Count - 1).ToList().ForEach(point => m_strokeBuilder.AddStrokePoint(point));
            Page page = m_pageController.GetCurrentPage();
            m_tapped = false;
            Gesture(MotionEvent.ActionType.Up, button);
            if (m_tapped && page != m_pageController.GetCurrentPage())
            {
                m_strokeBuilder.InputMode = InputMode.Unknown;
            }
            m_strokeBuilder.EndStroke(m_lastPoint);

            StrokeNode liveNode = m_liveNode;
            m_liveNode = null;
            SendOrPostCallback removeLiveNode = state => m_strokeRenderer.RemoveGraphicElement(liveNode, this);
            if (m_context != null)
            {
                m_context.Post(removeLiveNode, null);
            }
            else
            {
                removeLiveNode(null);
            }
            return true;
        }

        /// <summary>
        /// Ends the stroke of a device that lost its capture mid-stroke at its last point.
        /// </summary>
        private void Abandon(int device)
        {
            if (m_device == device)
            {
                Up(device, new List<StrokePoint>(), m_lastTime, false);
            }
        }

        private void Remember(List<StrokePoint> points, int time)
        {
            m_lastPoint = points[points.Count - 1];
            m_lastTime = time;
        }

        private void Gesture(MotionEvent.ActionType action, bool button)
        {
            if (m_gestureDetector != null)
            {
                m_gestureDetector.onTouchEvent(new MotionEvent(action, m_lastPoint.X, m_lastPoint.Y, m_lastTime, Math.Max(1, m_touches.Count), button));
            }
        }

        private void GestureDetector_onTap(object sender, TapData tapData)
        {
            m_tapped = true;
        }

        private List<StrokePoint> PagePoints(MouseEventArgs e)
        {
            Point point = e.GetPosition(this);
            return new List<StrokePoint> { PagePoint(point.X, point.Y, 1.0, e.Timestamp) };
        }

        private StrokePoint PagePoint(double x, double y, double pressure, int time)
        {
            return new StrokePoint(x + Margin.Left, y + Margin.Top, time, pressure);
        }

        private void PlaceBlankCanvasMessage()
        {
            m_blankCanvasMessage.Measure(new Size(double.PositiveInfinity, double.PositiveInfinity));
            SetLeft(m_blankCanvasMessage, (ActualWidth - m_blankCanvasMessage.DesiredSize.Width) / 2);
            SetTop(m_blankCanvasMessage, (ActualHeight - m_blankCanvasMessage.DesiredSize.Height) / 2);
        }

        private void PlaceCropRectangle()
        {
            SetLeft(m_cropRectangle, Math.Min(m_cropStart.X, m_lastPoint.X) - Margin.Left);
            SetTop(m_cropRectangle, Math.Min(m_cropStart.Y, m_lastPoint.Y) - Margin.Top);
            m_cropRectangle.Width = Math.Abs(m_lastPoint.X - m_cropStart.X);
            m_cropRectangle.Height = Math.Abs(m_lastPoint.Y - m_cropStart.Y);
        }
    }
}
