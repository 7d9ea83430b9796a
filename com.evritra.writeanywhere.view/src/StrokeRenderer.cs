using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using com.evritra.writeanywhere.view.graphic;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Draws stroke nodes: a stroke still being built segment by segment as its points come, a
    /// finished one in full. Eraser strokes only mark where to erase and are not drawn.
    /// </summary>
    public class StrokeRenderer : BaseRenderer
    {
        public StrokeRenderer(Zorder order)
            : base(order)
        {
        }

        public override void AddGraphicElement(Node node, WAInkCanvas canvas)
        {
            StrokeNode strokeNode = node as StrokeNode;
            if (strokeNode == null || strokeNode.GetStroke().InputMode == InputMode.StrokeEraser || strokeNode.GetStroke().InputMode == InputMode.PixelEraser)
            {
                return;
            }
            GraphicElement element;
            if (graphicElementDictionary.TryGetValue(node.GetID(), out element))
            {
                element.Update(canvas, node);
            }
            else
            {
                element = new StrokeElement(strokeNode);
                element.Add(canvas, node);
                graphicElementDictionary.Add(node.GetID(), element);
            }
        }

        /// <summary>
        /// Draws the stroke again as a command (red and dashed) or as ink, whether or not it was drawn
        /// before.
        /// </summary>
        public void SetInterpretedAsCommand(StrokeNode node, bool isCommand, WAInkCanvas canvas)
        {
            GraphicElement element;
            bool drawn = graphicElementDictionary.TryGetValue(node.GetID(), out element);
            if (!drawn)
            {
                element = new StrokeElement(node);
                graphicElementDictionary.Add(node.GetID(), element);
            }
            ((StrokeElement)element).IsInterpretedAsCommand = isCommand;
            if (drawn)
            {
                element.Update(canvas, node, true);
            }
            else
            {
                element.Add(canvas, node);
            }
        }
    }
}
