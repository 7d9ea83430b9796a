using System;
using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.view.graphic;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Draws the nodes of a page on a WAInkCanvas, with one graphic element per node id kept in
    /// graphicElementDictionary: a node drawn again replaces or updates its element.
    /// </summary>
    public abstract class BaseRenderer
    {
        protected Dictionary<Guid, GraphicElement> graphicElementDictionary = new Dictionary<Guid, GraphicElement>();

        protected BaseRenderer(Zorder order)
        {
            Order = order;
        }

        public Zorder Order { get; private set; }

        /// <summary>
        /// Draws a node that was added or changed; nodes of kinds the renderer does not draw are left.
        /// </summary>
        public abstract void AddGraphicElement(Node node, WAInkCanvas canvas);

        public void RemoveGraphicElement(Node node, WAInkCanvas canvas)
        {
            GraphicElement element;
            if (node != null && graphicElementDictionary.TryGetValue(node.GetID(), out element))
            {
                element.Remove(canvas);
                graphicElementDictionary.Remove(node.GetID());
            }
        }

        public void Clear(WAInkCanvas canvas)
        {
            foreach (GraphicElement element in graphicElementDictionary.Values)
            {
                element.Remove(canvas);
            }
            graphicElementDictionary.Clear();
        }
    }
}
