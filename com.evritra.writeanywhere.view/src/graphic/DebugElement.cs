/*
 * Draws half-transparent outline rectangles around document layout nodes so their bounding regions
 * show over the ink. Each node kind gets its own colour and offset from its bounding region.
 * Containers are pushed outward and words inward, so nested boxes stay apart: bulleted list out 6,
 * bullet item out 4, paragraph out 2, text line exact, word in 2. The rectangles become
 * DrawingVisuals in the inherited list, and GraphicElement.Add then puts them on the canvas.
 */
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.nodes;
using System;
using System.Windows;
using System.Windows.Media;
using com.evritra.rallazo.pil;
using Pen = System.Windows.Media.Pen;

namespace com.evritra.writeanywhere.view.graphic
{
    class DebugElement : GraphicElement
    {
        /// <summary>
        /// Offset unit in canvas units; every per-type outset or inset below is a multiple of it,
        /// so changing it scales all the gaps between nested boxes.
        /// </summary>
        private static readonly int margin = 1;

        public DebugElement(Node node) : base(node) { }

        public override void Add(WAInkCanvas canvas, Node node)
        {
            if (node is InkWord)
            {
                // Inset by two units on each side, hence four off the size: a word at x 10 with
                // width 50 becomes x 12 with width 46.
                drawRectangle(node.GetBoundingRegion().getX() + (2 * margin),
                          node.GetBoundingRegion().getY() + (2 * margin),
                          node.GetBoundingRegion().getWidth() - (4 * margin),
                          node.GetBoundingRegion().getHeight() - (4 * margin),
                          Colors.Red, canvas);

            }
            // These are separate ifs, so a node that matches more than one type gets one rectangle
            // per match.
            if (node is TextLine)
            {
                drawRectangle(node.GetBoundingRegion().getX(),
                              node.GetBoundingRegion().getY(),
                              node.GetBoundingRegion().getWidth(),
                              node.GetBoundingRegion().getHeight(),
                              Colors.Gold, canvas);
            }
            if (node is BulletedList)
            {
                // Outset six units on each side, so the size grows by twelve; the list box
                // encloses the item boxes drawn four units out.
                drawRectangle(node.GetBoundingRegion().getX() - 6 * margin,
                          node.GetBoundingRegion().getY() - 6 * margin,
                          node.GetBoundingRegion().getWidth() + 12 * margin,
                          node.GetBoundingRegion().getHeight() + 12 * margin,
                          Colors.Black, canvas);
            }
            // Paragraph is tested only when the node is not a BulletItem, so a bullet item gets
            // just the green box.
            if (node is BulletItem)
            {
                drawRectangle(node.GetBoundingRegion().getX() - 4 * margin,
                          node.GetBoundingRegion().getY() - 4 * margin,
                          node.GetBoundingRegion().getWidth() + 8 * margin,
                          node.GetBoundingRegion().getHeight() + 8 * margin,
                          Colors.DarkGreen, canvas);
            }
            else if (node is Paragraph)
            {
                drawRectangle(node.GetBoundingRegion().getX() - 2 * margin,
                            node.GetBoundingRegion().getY() - 2 * margin,
                            node.GetBoundingRegion().getWidth() + 4 * margin,
                            node.GetBoundingRegion().getHeight() + 4 * margin,
                            Colors.Blue, canvas);
            }

            // Puts the rectangles built above onto the canvas.
            base.Add(canvas, node);
        }

        /// <summary>
        /// Only the position is shifted into canvas-relative coordinates; width and height are used
        /// as given. Negatives are clamped to zero, so a word narrower than four units yields an
        /// empty rectangle rather than a negative size, which Rect rejects.
        /// </summary>
        private void drawRectangle(double x, double y, double width, double height, Color color, WAInkCanvas canvas, String text = null)
        {
            double left = ConvertXToRelative(x, canvas);
            double top = ConvertYToRelative(y, canvas);

            if (width < 0)
            {
                width = 0;
            }
            if (height < 0)
            {
                height = 0;
            }

            DrawingVisual visual = new DrawingVisual();
            Brush brush = new SolidColorBrush(color);
            // The same half-opaque brush serves the outline and any label, so both blend with the
            // ink beneath.
            brush.Opacity = 0.5;
            Pen p = new Pen(brush, 0.6);
            Rect rect = new Rect(left, top, width, height);
            using (DrawingContext dc = visual.RenderOpen())
            {
                dc.DrawRectangle(null, p, rect);
            }
            m_DrawingElementList.Add(visual);

            if (text != null)
            {
                DrawingVisual textVisual = new DrawingVisual();
                // Create formatted text.
                FormattedText formattedText = new FormattedText(
                    text,
                    System.Globalization.CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface("Verdana"),
                    10,
                    brush);
                // The label sits one unit in from the left edge and twelve above the bottom edge,
                // about one line of size-10 text, so it lands inside the box's lower-left corner.
                Point point = new Point(left + 1, top + height - 12);
                using (DrawingContext dc = textVisual.RenderOpen())
                {
                    dc.DrawText(formattedText, point);
                }
                m_DrawingElementList.Add(textVisual);
            }
        }
    }

}
