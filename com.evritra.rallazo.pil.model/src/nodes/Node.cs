using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.model;
using com.evritra.rallazo.pil.recognition_engine;

namespace com.evritra.rallazo.pil.nodes
{
    /// <summary>
    /// A node of a page's ink: a layout holds lines, a line words, a word strokes. Each node has an
    /// id of its own; a container's bounding region is the union of its children's.
    /// </summary>
    public class Node
    {
        private readonly Guid m_id = Guid.NewGuid();
        internal Node m_parent;
        internal readonly List<Node> m_children = new List<Node>();

        public Guid GetID() { return m_id; }
        public Node GetParent() { return m_parent; }
        public List<Node> GetChildren() { return m_children; }

        public virtual BoundingRegion GetBoundingRegion()
        {
            BoundingRegion region = new BoundingRegion();
            m_children.ForEach(child => region.union(child.GetBoundingRegion()));
            return region;
        }

        /// <summary>
        /// Adds the child before the first child with a greater key, or at the end without a key.
        /// </summary>
        internal void Add(Node child, Func<Node, double> key)
        {
            int index = key == null ? -1 : m_children.FindIndex(c => key(c) > key(child));
            m_children.Insert(index < 0 ? m_children.Count : index, child);
            child.m_parent = this;
        }

        /// <summary>
        /// This node and all below it.
        /// </summary>
        internal List<Node> Flatten()
        {
            List<Node> nodes = new List<Node> { this };
            m_children.ForEach(child => nodes.AddRange(child.Flatten()));
            return nodes;
        }
    }

    public class StrokeNode : Node
    {
        private readonly Stroke m_stroke;
        private BoundingRegion m_region;
        private bool m_isBuilding;

        /// <summary>
        /// A complete node keeps a copy of the stroke as it is now; otherwise the node follows the
        /// stroke while it is built.
        /// </summary>
        public StrokeNode(Stroke stroke, bool complete)
        {
            m_stroke = complete ? new Stroke(stroke) : stroke;
            updateGeometry();
        }

        public Stroke GetStroke() { return m_stroke; }

        public bool IsBuilding { get { return m_isBuilding; } }

        public void SetBuildingState(bool isBuilding) { m_isBuilding = isBuilding; }

        /// <summary>
        /// Takes the bounding region again from the stroke, once points were added.
        /// </summary>
        public void updateGeometry() { m_region = m_stroke.getBoundingRegion(); }

        public override BoundingRegion GetBoundingRegion() { return m_region; }
    }

    public class InkWord : Node
    {
        public List<StrokeNode> GetStrokeNodeList() { return m_children.Cast<StrokeNode>().ToList(); }

        public string GetText() { return HandwritingRecognizer.Recognize(GetStrokeNodeList()); }
    }

    public class TextLine : Node
    {
        public List<InkWord> getWords() { return m_children.Cast<InkWord>().ToList(); }

        /// <summary>
        /// The start time of the line's latest stroke, so the line written to last has the greatest.
        /// </summary>
        public long GetTimeStamp()
        {
            return Flatten().OfType<StrokeNode>().Select(s => s.GetStroke().getTimeStamp()).DefaultIfEmpty().Max();
        }
    }

    /// <summary>
    /// The node at the top of a page, which places strokes into words and lines.
    /// </summary>
    public abstract class NodeLayout : Node
    {
        public List<TextLine> GetLines() { return m_children.Cast<TextLine>().ToList(); }

        public List<InkWord> GetWords() { return GetLines().SelectMany(line => line.getWords()).ToList(); }

        /// <summary>
        /// Places the stroke and returns its word.
        /// </summary>
        internal abstract InkWord AddStroke(StrokeNode stroke);

        /// <summary>
        /// Takes the strokes out of their words; a word all of whose strokes go, or a line all of
        /// whose words go, is taken off whole and keeps its children (the words of a deleted line
        /// are typed after it). Returns the strokes, the words that went, and their lines.
        /// </summary>
        internal List<Node> RemoveStrokes(HashSet<Node> strokes)
        {
            List<Node> touched = new List<Node>(strokes);
            foreach (TextLine line in GetLines().Where(l => l.getWords().Any(w => w.m_children.Any(strokes.Contains))))
            {
                List<InkWord> gone = line.getWords().Where(w => w.m_children.All(strokes.Contains)).ToList();
                if (gone.Count == line.m_children.Count)
                {
                    m_children.Remove(line);
                }
                else
                {
                    gone.ForEach(w => line.m_children.Remove(w));
                    line.getWords().ForEach(w => w.m_children.RemoveAll(strokes.Contains));
                }
                touched.AddRange(gone);
                touched.Add(line);
            }
            return touched;
        }
    }

    /// <summary>
    /// Kinds of node for layouts with paragraphs and lists; the single-paragraph layout puts its
    /// lines straight under itself and makes none of these.
    /// </summary>
    public class Paragraph : Node
    {
    }

    public class BulletItem : Paragraph
    {
    }

    public class BulletedList : Node
    {
    }
}
