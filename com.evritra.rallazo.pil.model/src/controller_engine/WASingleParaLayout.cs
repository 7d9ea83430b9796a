using System;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.controller_engine
{
    /// <summary>
    /// Lays out ink as one paragraph: lines top to bottom, words left to right in each line.
    /// </summary>
    public class WASingleParaLayout : NodeLayout
    {
        private const double MIN_LINE_HEIGHT = 20;

        /// <summary>
        /// A stroke goes into the first line whose extent, widened by half the line's height (at
        /// least MIN_LINE_HEIGHT) on each side, takes in the stroke's vertical centre, else into a
        /// new line. In its line it joins every word it
        /// comes within half a line height of (merging them), else it starts a new word.
        /// </summary>
        internal override InkWord AddStroke(StrokeNode stroke)
        {
            BoundingRegion bounds = stroke.GetBoundingRegion();
            TextLine line = GetLines().Find(l => Math.Abs(bounds.getCenterY() - l.GetBoundingRegion().getCenterY()) <= Height(l));
            InkWord word = null;
            if (line != null)
            {
                double gap = Height(line) / 2;
                foreach (InkWord other in line.getWords())
                {
                    BoundingRegion region = other.GetBoundingRegion();
                    if (bounds.getLeft() > region.getRight() + gap || bounds.getRight() < region.getLeft() - gap)
                    {
                        continue;
                    }
                    if (word == null)
                    {
                        word = other;
                        continue;
                    }
                    other.m_children.ForEach(s => word.Add(s, null));
                    line.m_children.Remove(other);
                }
            }
            if (word == null)
            {
                word = new InkWord();
            }
            word.Add(stroke, null);
            if (line == null)
            {
                line = new TextLine();
                line.Add(word, null);
                Add(line, n => n.GetBoundingRegion().getTop());
            }
            else if (word.m_parent == null)
            {
                line.Add(word, n => n.GetBoundingRegion().getLeft());
            }
            return word;
        }

        private static double Height(TextLine line)
        {
            return Math.Max(line.GetBoundingRegion().getHeight(), MIN_LINE_HEIGHT);
        }
    }
}
