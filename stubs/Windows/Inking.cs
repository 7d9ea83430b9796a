// Stand-in for the Windows Runtime namespace Windows.UI.Input.Inking (no package serves it for net48):
// the stroke builder keeps the points it is given and returns them as rendering segments; there are
// no installed handwriting recognizers.
using System.Collections.Generic;
using Windows.Foundation;

namespace Windows.UI.Input.Inking
{
    public enum PenTipShape { Circle }

    public class InkDrawingAttributes
    {
        public bool IgnorePressure { get; set; }
        public PenTipShape PenTip { get; set; }
        public bool FitToCurve { get; set; }
    }

    public class InkStrokeRenderingSegment
    {
        public Point Position { get; internal set; }
        public Point BezierControlPoint1 { get; internal set; }
        public Point BezierControlPoint2 { get; internal set; }
    }

    public class InkStroke
    {
        private readonly List<Point> m_points;
        private readonly bool m_fitToCurve;

        internal InkStroke(List<Point> points, bool fitToCurve)
        {
            m_points = points;
            m_fitToCurve = fitToCurve;
        }

        /// <summary>
        /// One segment per point: the first holds the start point, each later one a cubic Bezier
        /// from the previous point. Fitted to a curve, the control points follow a Catmull-Rom
        /// spline through the points; otherwise they lie on the straight line between them.
        /// </summary>
        public IReadOnlyList<InkStrokeRenderingSegment> GetRenderingSegments()
        {
            var segments = new List<InkStrokeRenderingSegment>();
            int n = m_points.Count;
            for (int i = 0; i < n; i++)
            {
                Point p1 = m_points[i], p0 = m_points[i > 0 ? i - 1 : 0];
                Point prev = m_points[i > 1 ? i - 2 : 0], next = m_points[i < n - 1 ? i + 1 : i];
                double k = m_fitToCurve ? 6 : double.PositiveInfinity;
                segments.Add(new InkStrokeRenderingSegment
                {
                    Position = p1,
                    BezierControlPoint1 = new Point(p0.X + (p1.X - prev.X) / k, p0.Y + (p1.Y - prev.Y) / k),
                    BezierControlPoint2 = new Point(p1.X - (next.X - p0.X) / k, p1.Y - (next.Y - p0.Y) / k)
                });
            }
            return segments;
        }
    }

    public class InkStrokeBuilder
    {
        private InkDrawingAttributes m_attributes = new InkDrawingAttributes();

        public void SetDefaultDrawingAttributes(InkDrawingAttributes attributes)
        {
            m_attributes = attributes;
        }

        public InkStroke CreateStroke(IEnumerable<Point> points)
        {
            return new InkStroke(new List<Point>(points), m_attributes.FitToCurve);
        }
    }

    public class InkRecognizer
    {
    }

    public class InkManager
    {
        public IReadOnlyList<InkRecognizer> GetRecognizers()
        {
            return new List<InkRecognizer>();
        }
    }
}
