/*
 * Draws one ink stroke node as WPF visuals, either growing it piece by piece while the stroke is
 * still being written or redrawing it whole once it is finished. While the stroke is building,
 * EnterLiveRender draws the points present so far and UpdateLiveRender adds the latest point. The
 * previous and current point and pressure fields carry state between those calls. For a finished
 * stroke, StrokeReRender picks a rendering method from cached settings and the stroke's input
 * source and builds visuals into the inherited list, which GraphicElement.Add then attaches.
 * During live drawing, translucent pens are redrawn as one curve through all points, and opaque
 * pens as short lines whose width follows pressure.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using Windows.Foundation;
using Windows.UI.Input.Inking;
using com.evritra.writeanywhere.Settings.Enumerations;
using System.Windows;
using System.Windows.Media;
using com.evritra.writeanywhere.Core;
using com.evritra.writeanywhere.Settings;
using com.evritra.utilities;
using Pen = System.Windows.Media.Pen;

namespace com.evritra.writeanywhere.view.graphic
{
    partial class StrokeElement : GraphicElement
    {
        /// <summary>
        /// One builder shared by all instances; the default attributes set in the static
        /// constructor (pressure honoured, round tip, curve fitting) shape every stroke it creates.
        /// </summary>
        static InkStrokeBuilder s_inkStrokeBuilder = new InkStrokeBuilder();
        static StrokeRenderingMethod s_strokeRenderingMethodPen;
        static StrokeRenderingMethod s_strokeRenderingMethodFinger;

        /// <summary>
        /// Runs once for the type: subscribes to the settings singleton so the two cached rendering
        /// choices stay current, then reads their starting values.
        /// </summary>
        static StrokeElement()
        {
            WASettings settings = WASettings.getInstance();
            settings.PropertyChanged += new PropertyChangedEventHandler(settings_PropertyChanged);

            s_strokeRenderingMethodPen = settings.StrokeRenderingMethodPen;
            s_strokeRenderingMethodFinger = settings.StrokeRenderingMethodFinger;

            var attributes = new InkDrawingAttributes();
            attributes.IgnorePressure = false;
            attributes.PenTip = PenTipShape.Circle;
            attributes.FitToCurve = true;

            s_inkStrokeBuilder.SetDefaultDrawingAttributes(attributes);
        }

        static private void settings_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Matches by the settings key name; any other property change leaves both cached
            // choices as they are.
            if (e.PropertyName == SettingsKey.PEN_RENDERING_CHOICE.ToString())
            {
                s_strokeRenderingMethodPen =
                WASettings.getInstance().StrokeRenderingMethodPen;
            }
            else if (e.PropertyName == SettingsKey.FINGER_RENDERING_CHOICE.ToString())
            {
                s_strokeRenderingMethodFinger =
                WASettings.getInstance().StrokeRenderingMethodFinger;
            }
        }

        /// <summary>
        /// Decides by input source, using the given stroke or else this element's own. Pen input
        /// uses the pen choice unless its colour is translucent, in which case the finger choice
        /// applies. Finger, mouse and any other source use the finger choice. With no stroke at
        /// all, the pen choice is returned.
        /// </summary>
        public StrokeRenderingMethod getStrokeRenderingMethod(Stroke stroke = null)
        {
            Stroke checkStroke = (null == stroke) ? this.m_stroke : stroke;
            // Try to return the correct method to use:
            if (null == checkStroke)
            {
                return s_strokeRenderingMethodPen;
            }

            // What type of event was this stroke created from?
            StrokeRenderingMethod method = s_strokeRenderingMethodPen;
            switch (checkStroke.InputSource)
            {
                case MotionEvent.SourceType.Pen:
                        method =  DoesStrokeUseHighlighterPen(checkStroke)  ? s_strokeRenderingMethodFinger : s_strokeRenderingMethodPen;
                    break;
                case MotionEvent.SourceType.Finger:
                case MotionEvent.SourceType.Mouse:
                default:
                    method = s_strokeRenderingMethodFinger;
                    break;
            }
            return method;
        }

        /// <summary>
        /// Live-render state in canvas-relative coordinates: the previous and current point and
        /// pressure bound the segment being drawn, and the list keeps every point so far for the
        /// translucent curve.
        /// </summary>
        private System.Windows.Point m_previousPoint = new System.Windows.Point();
        private System.Windows.Point m_currentPoint = new System.Windows.Point();
        private List<System.Windows.Point> m_renderingLiveStrokePoints = new List<System.Windows.Point>();
        private double m_previousPressure;
        private double m_currentPressure;
        private System.Windows.Media.Pen m_currentPen;

        private StrokeNode m_strokeNode;
        private Stroke m_stroke;


        /// <summary>
        /// Pen style for strokes read as commands: red and dashed four on, four off, replacing the
        /// stroke's own colour.
        /// </summary>
        private SolidColorBrush CommandBrush = new SolidColorBrush(Colors.Red);
        private DashStyle CommandDashStyle = new DashStyle(new double[] { 4, 4 }, 0);
        /// <summary>
        /// Read by UpdateCurrentPen and StrokeReRender, so it must be set before rendering for the
        /// command look to appear.
        /// </summary>
        public Boolean IsInterpretedAsCommand { get; set; }

        public StrokeElement(StrokeNode node) : base(node) 
        {
            IsInterpretedAsCommand = false;
        }

        /// <summary>
        /// A building stroke is drawn incrementally straight onto the canvas. A finished one first
        /// drops its existing visuals, is rebuilt into the list, and is then attached.
        /// </summary>
        public override void Add(WAInkCanvas canvas, Node node)
        {
            StrokeNode strokeNode = node as StrokeNode;
            if (strokeNode == null)
            {
                return;
            }

            if (strokeNode.IsBuilding)
            {
                EnterLiveRender(strokeNode, canvas);
            }
            else
            {
                Remove(canvas);
                try
                {
                    StrokeReRender(strokeNode, canvas);
                }
                catch (Exception ex)
                {
                    // Handle the known case of stroke 
                    com.evritra.utilities.DesktopLogger.WriteLine("Exception calling StrokeReRender", ex);
                    // Only an initialization failure propagates; any other error is logged, and
                    // the visuals built so far are still attached below.
                    if (ex.Message.IndexOf("Initialization failure", StringComparison.OrdinalIgnoreCase) >= 0)
                    {
                        com.evritra.utilities.DesktopLogger.WriteLine("Initialization Exception - rethrow!");
                        throw;
                    }
                }
                base.Add(canvas, strokeNode);
            }
        }

        /// <summary>
        /// Like Add, except that every rebuild exception is logged and swallowed, and a building
        /// stroke gets only its newest point unless drawAll is set.
        /// </summary>
        public override void Update(WAInkCanvas canvas, Node node, bool drawAll = false)
        {
            StrokeNode strokeNode = node as StrokeNode;
            if (strokeNode == null)
            {
                return;
            }

            if (strokeNode.IsBuilding)
            {
                UpdateLiveRender(strokeNode, canvas, drawAll);
            }
            else
            {
                Remove(canvas);
                try
                {
                    StrokeReRender(strokeNode, canvas);
                }
                catch (Exception ex)
                {
                    com.evritra.utilities.DesktopLogger.WriteLine("Exception calling StrokeReRender", ex);
                }
                base.Add(canvas, strokeNode);
            }
        }

        /// <summary>
        /// Starts live rendering: caches the node and its stroke for later UpdateLiveRender calls,
        /// builds the pen, resets the point state and draws every point already present.
        /// </summary>
        public void EnterLiveRender(StrokeNode node, WAInkCanvas canvas)
        {
            m_strokeNode = node;
            m_stroke = m_strokeNode.GetStroke();

            UpdateCurrentPen(m_stroke.pen.RGBcolor, m_stroke.pen.LineWidth);

            m_previousPoint = new System.Windows.Point();
            m_currentPoint = new System.Windows.Point();
            m_renderingLiveStrokePoints.Clear();
            
            var strokePoints = m_stroke.StrokePoints;
            for (int index = 0; index < strokePoints.Count; index++)
            {
                StrokePoint point = strokePoints[index];

                m_currentPoint.X = ConvertXToRelative(point.X, canvas);
                m_currentPoint.Y = ConvertYToRelative(point.Y, canvas);
                m_currentPressure = point.Pressure;

                // Point is a struct, so the list keeps a copy even though m_currentPoint is
                // overwritten on the next pass.
                m_renderingLiveStrokePoints.Add(m_currentPoint);

                // A segment needs two points, so the first point only seeds the previous point and
                // pressure. The translucent curve replaces the one drawn for the points before it.
                if (index > 0)
                {
                    if (DoesStrokeUseHighlighterPen(m_stroke))
                    {
                        base.Remove(canvas);
                    }
                    canvas.WAVisualHost.Children.Add((DoesStrokeUseHighlighterPen(m_stroke)) ? RenderStrokeSegment_WindowsBezier(canvas) : RenderStrokeSegment_EvritraPressure());
                }

                m_previousPoint.X = m_currentPoint.X;
                m_previousPoint.Y = m_currentPoint.Y;
                m_previousPressure = m_currentPressure;
            }
        }

        public void UpdateLiveRender(StrokeNode node, WAInkCanvas canvas, bool drawAll = false)
        {
            if (drawAll)
            {
                // drawAll drops every visual and rebuilds the whole stroke into the list.
                // base.Update then clears that list and calls the overridden Add, which for a
                // stroke still building runs EnterLiveRender and draws all points onto the canvas.
                base.Remove(canvas);
                if (DoesStrokeUseHighlighterPen(m_stroke))
                {
                    StrokeReRender_WindowsBezier(node, canvas);
                }
                else
                {
                    StrokeReRender_EvritraPressure(node, canvas);
                }

                base.Update(canvas, node);

                return;
            }
            // Incremental updates extend the point state saved for the stroke cached by
            // EnterLiveRender, so they are accepted only for that node.
            if (node != m_strokeNode)
            {
                throw new ArgumentException("UpdateLiveRender called for StrokeNode " + node.GetID() + ", expecting StrokeNode " + m_strokeNode.GetID() + "!", "node");
            }

            // Only the newest point is read, so a call is expected after each added point; points
            // added between calls are left out of the drawing.
            StrokePoint point = m_stroke.GetLastPoint();

            m_currentPoint.X = ConvertXToRelative(point.X, canvas);
            m_currentPoint.Y = ConvertYToRelative(point.Y, canvas);
            m_currentPressure = point.Pressure;

            m_renderingLiveStrokePoints.Add(m_currentPoint);

            // A translucent stroke is redrawn as a single curve, which avoids darker spots where
            // separately drawn translucent pieces would overlap; the list then holds just that one
            // visual.
            if( DoesStrokeUseHighlighterPen(m_stroke) ){
                base.Remove(canvas);
                canvas.WAVisualHost.Children.Add(RenderStrokeSegment_WindowsBezier(canvas));
            }else {
                canvas.WAVisualHost.Children.Add(RenderStrokeSegment_EvritraPressure());
            }

            // Point is a struct, so this assignment copies the value rather than sharing it.
            m_previousPoint = m_currentPoint;
            m_previousPressure = m_currentPressure;
        }

        private void StrokeReRender(StrokeNode node, WAInkCanvas canvas)
        {
            StrokeRenderingMethod renderingMethod = getStrokeRenderingMethod(node.GetStroke());

            // Under the pressure method or an unknown one, a stroke marked as a command is drawn
            // as a fitted curve instead of pressure lines.
            switch (renderingMethod)
            {
                case StrokeRenderingMethod.PLATFORM_WINDOWS_BEZIER:
                    StrokeReRender_WindowsBezier(node, canvas);
                    break;
                case StrokeRenderingMethod.EVRITRA_SPEED:
                    StrokeReRender_EvritraSpeed(node, canvas);
                    break;
                case StrokeRenderingMethod.EVRITRA_PRESSURE:
                default:
                    if (IsInterpretedAsCommand)
                    {
                        StrokeReRender_WindowsBezier(node, canvas);
                    }
                    else
                    {
                        StrokeReRender_EvritraPressure(node, canvas);
                    }
                    break;
            }
        }

        /// <summary>
        /// Fits a Bézier curve to the stroke's points through the shared builder and draws it as
        /// one visual, which is stored in the list but not put on the canvas. Returns null for
        /// fewer than two points, a failed fit or no rendering segments.
        /// </summary>
        private DrawingVisual StrokeReRender_WindowsBezier(StrokeNode node, WAInkCanvas canvas)
        {
            // Collects diagnostic text that the finally block writes out only when the fit was
            // skipped or failed.
            var logIncompleteSegments = "";
            Stroke stroke = node.GetStroke();
            logIncompleteSegments += "is stroke null? " + (null == stroke).ToString() + "; ";
            UpdateCurrentPen(stroke.pen.RGBcolor, stroke.pen.LineWidth);

            List<Windows.Foundation.Point> points = new List<Windows.Foundation.Point>();
            logIncompleteSegments += "stroke.StrokePoints count: " + stroke.StrokePoints.Count + "; ";
            foreach (StrokePoint point in stroke.StrokePoints)
            {
                points.Add(new Windows.Foundation.Point(point.X, point.Y));
            }
            logIncompleteSegments += "points.Count: " + points.Count + "; ";

            bool logSomething = false;
            InkStroke inkStroke;
            try
            {
                if (points.Count <= 1)
                {
                    string msg = "Error!: This stroke node (" + node.ToString() + ") has not enough points (" + points.Count + ")! Not rendering this stroke!";
                    DesktopLogger.WriteLine(msg, new Exception("This is a dummy exception, but the Message is an issue.  Points will not generate a Stroke! "));
                    logSomething = true;
                    return null;
                }
                inkStroke = s_inkStrokeBuilder.CreateStroke(points);
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception calling s_inkStrokeBuilder.CreateStroke", ex);
                logSomething = true;

                // Handle the known case of stroke 
                if (ex.Message.IndexOf("Initialization failure", StringComparison.OrdinalIgnoreCase) >= 0)
                {
                    DesktopLogger.WriteLine("Initialization Exception - rethrow!");
                    // As in Add, only an initialization failure escapes; any other fit error
                    // leaves the stroke undrawn.
                    throw;
                }
                return null;
            }
            finally
            {
                if (logSomething)
                {
                    DesktopLogger.WriteLine("Create Stroke Log: " + logIncompleteSegments, new Exception("dummy exception.  Needed to log out the results of the path of Create Stroke Logging"));
                }
            }

            IReadOnlyList<InkStrokeRenderingSegment> renderingSegments;               
            try
            {
                renderingSegments = inkStroke.GetRenderingSegments();
            }
            catch (Exception ex)
            {
                DesktopLogger.WriteLine("Exception calling inkStroke.GetRenderingSegments", ex);
                return null;
            }

            if (renderingSegments.Count <= 0)
            {
                DesktopLogger.WriteLine("Error!: renderingSegments count is " + renderingSegments.Count + ". Not rendering this stroke!", DesktopLogger.DEBUG_LEVEL.EXCEPTION);
                return null;
            }

            List<System.Windows.Point> controlPoints = new List<System.Windows.Point>();
            // The first segment only gives the start point; each later one supplies two control
            // points and an end point, so three segments become six points describing two cubic
            // curves.
            Windows.Foundation.Point startPoint = renderingSegments.First().Position;

            for (int i = 1; i < renderingSegments.Count; i++)
            {
                // Fitting is done in document coordinates, and only its results are shifted onto
                // the canvas.
                controlPoints.Add(new System.Windows.Point(ConvertXToRelative(renderingSegments[i].BezierControlPoint1.X, canvas), ConvertYToRelative(renderingSegments[i].BezierControlPoint1.Y, canvas)));
                controlPoints.Add(new System.Windows.Point(ConvertXToRelative(renderingSegments[i].BezierControlPoint2.X, canvas), ConvertYToRelative(renderingSegments[i].BezierControlPoint2.Y, canvas)));
                controlPoints.Add(new System.Windows.Point(ConvertXToRelative(renderingSegments[i].Position.X, canvas), ConvertYToRelative(renderingSegments[i].Position.Y, canvas)));
            }

            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();

            StreamGeometry geometry = new StreamGeometry();
            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(
                    new System.Windows.Point(ConvertXToRelative(startPoint.X, canvas), ConvertYToRelative(startPoint.Y, canvas)),
                    false,
                    false);

                geometryContext.PolyBezierTo(controlPoints, true, true);
            }

            // Freezing makes the geometry read-only, and the bitmap cache lets WPF reuse the
            // rasterised stroke instead of redrawing its geometry.
            geometry.Freeze();
            dc.DrawGeometry(null, m_currentPen, geometry);
            dc.Close();
            visual.CacheMode = new System.Windows.Media.BitmapCache();
            m_DrawingElementList.Add(visual);

            return visual;
        }

        /// <summary>
        /// Draws one line for each pair of neighbouring points, with a width that follows their
        /// pressure; a stroke with zero or one point draws nothing, since there is no pair.
        /// </summary>
        private void StrokeReRender_EvritraPressure(StrokeNode node, WAInkCanvas canvas)
        {
            Stroke stroke = node.GetStroke();
            if (stroke.getPointCount() < 1)
            {
                return;
            }

            m_previousPoint = new System.Windows.Point();
            m_currentPoint = new System.Windows.Point();
            UpdateCurrentPen(stroke.pen.RGBcolor, stroke.pen.LineWidth);

            var strokePoints = stroke.StrokePoints;
            for (int index = 0; index < strokePoints.Count; index++)
            {
                StrokePoint point = strokePoints[index];

                m_currentPoint.X = ConvertXToRelative(point.X, canvas);
                m_currentPoint.Y = ConvertYToRelative(point.Y, canvas);
                m_currentPressure = point.Pressure;

                if (index > 0)
                {
                    RenderStrokeSegment_EvritraPressure();
                }

                m_previousPoint.X = m_currentPoint.X;
                m_previousPoint.Y = m_currentPoint.Y;
                m_previousPressure = m_currentPressure;
            }
        }

        /// <summary>
        /// Treats a colour with alpha below 240 as translucent: alpha 128 gives true and 255 gives
        /// false; a stroke without a pen counts as opaque.
        /// </summary>
        private bool DoesStrokeUseHighlighterPen(Stroke stroke)
        {
            if (null == stroke.pen)
            {
                return false;
            }
            byte alpha = stroke.pen.RGBcolor.A;
            return (240 > alpha);
        }

        private void UpdateCurrentPen(Windows.UI.Color color, double thickness)
        {
            // Command strokes ignore the given colour but keep the thickness.
            if (IsInterpretedAsCommand)
            {
                m_currentPen = new Pen(CommandBrush, thickness);
                m_currentPen.DashStyle = CommandDashStyle;
            }
            else
            {
                m_currentPen = new Pen(
                        new SolidColorBrush(StructConvertLayer.ColorMetroConvert(color)),
                        thickness);
                m_currentPen.DashStyle = System.Windows.Media.DashStyles.Solid;
            }

            // Round joins and caps make separately drawn segments meet without notches at their
            // shared ends.
            m_currentPen.LineJoin = PenLineJoin.Round;
            m_currentPen.StartLineCap = PenLineCap.Round;
            m_currentPen.EndLineCap = PenLineCap.Round;
        }

        private DrawingVisual RenderStrokeSegment_EvritraPressure()
        {
            DrawingVisual visual = new DrawingVisual();

            // Cloned, so scaling the width here leaves the shared pen unchanged for later
            // segments.
            Pen line_pen = m_currentPen.Clone();
            // Width scales by the mean pressure at the segment's two ends: thickness 2 with
            // pressures 0.4 and 0.6 gives 2 × 0.5 = 1.
            line_pen.Thickness = line_pen.Thickness * (Math.Abs(m_currentPressure + m_previousPressure) / 2.0);

            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawLine(line_pen, m_previousPoint, m_currentPoint);
            }
            m_DrawingElementList.Add(visual);

            return visual;
        }

        /// <summary>
        /// Draws all live points as one curve: the first is the start, and the rest go to
        /// PolyBezierTo in order as control and end points.
        /// </summary>
        private DrawingVisual RenderStrokeSegment_WindowsBezier(WAInkCanvas canvas)
        {
            DrawingVisual visual = new DrawingVisual();
            DrawingContext dc = visual.RenderOpen();

            StreamGeometry geometry = new StreamGeometry();

            using (StreamGeometryContext geometryContext = geometry.Open())
            {
                geometryContext.BeginFigure(
                    m_renderingLiveStrokePoints[0],
                    false,
                    false);

                geometryContext.PolyBezierTo(
                    m_renderingLiveStrokePoints.GetRange(1, m_renderingLiveStrokePoints.Count - 1),
                    true,
                    true);
            }
            geometry.Freeze();

            dc.DrawGeometry(null, m_currentPen, geometry);
            dc.Close();

            visual.CacheMode = new System.Windows.Media.BitmapCache();
            m_DrawingElementList.Add(visual);

            return visual;
        }
    }
}
