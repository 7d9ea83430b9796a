/*
 * Base for objects that draw one document node as a set of WPF DrawingVisuals hosted on the
 * canvas's WAVisualHost. Subclasses fill m_DrawingElementList, then Add attaches every listed
 * visual. Remove detaches them and empties the list.
 */
using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;
using System.Windows.Media;

namespace com.evritra.writeanywhere.view.graphic
{
    public abstract class GraphicElement
    {
        protected List<DrawingVisual> m_DrawingElementList;
        protected Guid m_id;

        public GraphicElement(Node node)
        {
            m_id = node.GetID();
            m_DrawingElementList = new List<DrawingVisual>();
        }
        public virtual void Add(WAInkCanvas canvas, Node node)
        {
            if (m_DrawingElementList.Count > 0)
            {
                foreach (DrawingVisual visual in m_DrawingElementList)
                {
                    canvas.WAVisualHost.Children.Add(visual);
                }
            }
        }

        public virtual void Update(WAInkCanvas canvas, Node node, bool drawAll = false)
        {
            // The default conversion is to remove and add - to do nothing, override this function in a subtype

            Remove(canvas);
            Add(canvas, node);
        }

        /// <summary>
        /// Because the list is cleared, a following Add shows nothing until a subclass rebuilds the
        /// visuals.
        /// </summary>
        public virtual void Remove(WAInkCanvas canvas)
        {
            if (m_DrawingElementList.Count > 0)
            {
                foreach (DrawingVisual visual in m_DrawingElementList)
                {
                    canvas.WAVisualHost.Children.Remove(visual);
                }
                m_DrawingElementList.Clear();
            }
        }

        public List<DrawingVisual> GetVisualDrawingElementList()
        {
            return m_DrawingElementList;
        }

        public Guid GetID()
        {
            return m_id;
        }

        /// <summary>
        /// Converts a document coordinate to one relative to the canvas by subtracting its margin:
        /// x 120 with a left margin of 20 gives 100.
        /// </summary>
        protected double ConvertXToRelative(double x, WAInkCanvas canvas)
        {
            return x - canvas.Margin.Left;
        }

        protected double ConvertYToRelative(double y, WAInkCanvas canvas)
        {
            return y - canvas.Margin.Top;
        }
    }
}
