/*
 * Builds a debug outline element for each node passed in that is not a stroke, and places it on
 * the canvas, keeping one element per node ID in the inherited dictionary.
 */
using com.evritra.writeanywhere.Core;
using System.Collections.Generic;
using com.evritra.writeanywhere.Settings;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.view.graphic;
using com.evritra.utilities;

namespace com.evritra.writeanywhere.view
{
    public class DebugRenderer : BaseRenderer
    {
        public DebugRenderer(Zorder order)
            : base(order)
        {
        }

        public override void AddGraphicElement(Node node, WAInkCanvas canvas)
        {        
            GraphicElement element = null;
            if (!(node is StrokeNode))
            {
                element = new DebugElement(node);
            }
            if (element == null)
            {
                return;
            }

            GraphicElement oldElement;
            // When the node already has an element, its old visuals leave the canvas before the
            // new ones go on, so repeated calls for one node do not stack outlines.
            if (graphicElementDictionary.TryGetValue(node.GetID(), out oldElement))
            {
                oldElement.Remove(canvas);
                element.Add(canvas, node);
                graphicElementDictionary[node.GetID()] = element;
            }
            else
            {
                element.Add(canvas, node);
                graphicElementDictionary.Add(node.GetID(), element);
            }
        }

    }
}
