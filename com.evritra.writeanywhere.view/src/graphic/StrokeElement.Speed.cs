using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.writeanywhere.view.graphic
{
    partial class StrokeElement
    {
        // Writing speed, in node units per millisecond, that halves the pen's thickness.
        private const double HalfWidthSpeed = 1.5;
        private const double MinimumSpeedWidth = 0.3;

        /// <summary>
        /// Draws the stroke segment by segment as StrokeReRender_EvritraPressure does, with each
        /// point's speed in place of its pressure: at rest a point takes the full thickness, at
        /// HalfWidthSpeed half of it, and never less than MinimumSpeedWidth of it. Points that came
        /// with the same timestamp take their speed from the last point before them; without
        /// timestamps the stroke keeps the full thickness.
        /// </summary>
        private void StrokeReRender_EvritraSpeed(StrokeNode node, WAInkCanvas canvas)
        {
            Stroke stroke = node.GetStroke();
            if (stroke.getPointCount() < 1)
            {
                return;
            }

            m_previousPoint = new System.Windows.Point();
            m_currentPoint = new System.Windows.Point();
            UpdateCurrentPen(stroke.pen.RGBcolor, stroke.pen.LineWidth);

            List<StrokePoint> strokePoints = stroke.StrokePoints;
            int firstOfTime = 0;
            for (int index = 0; index < strokePoints.Count; index++)
            {
                StrokePoint point = strokePoints[index];
                if (index > 0 && point.TimeStamp != strokePoints[index - 1].TimeStamp)
                {
                    firstOfTime = index;
                }

                m_currentPoint.X = ConvertXToRelative(point.X, canvas);
                m_currentPoint.Y = ConvertYToRelative(point.Y, canvas);
                m_currentPressure = 1.0;
                if (firstOfTime > 0 && point.TimeStamp > strokePoints[firstOfTime - 1].TimeStamp)
                {
                    StrokePoint from = strokePoints[firstOfTime - 1];
                    double speed = Math.Sqrt((point.X - from.X) * (point.X - from.X) + (point.Y - from.Y) * (point.Y - from.Y)) / (point.TimeStamp - from.TimeStamp);
                    m_currentPressure = Math.Max(MinimumSpeedWidth, 1.0 / (1.0 + speed / HalfWidthSpeed));
                }

                if (index > 0)
                {
                    RenderStrokeSegment_EvritraPressure();
                }

                m_previousPoint.X = m_currentPoint.X;
                m_previousPoint.Y = m_currentPoint.Y;
                m_previousPressure = m_currentPressure;
            }
        }
    }
}
