using System;
using System.Collections.Generic;
using System.Linq;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.model
{
    /// <summary>
    /// The ink of one page, laid out by its layout node, and the time the page was made.
    /// </summary>
    public class Page
    {
        public Page(NodeLayout layout) : this(DateTime.Now.ToString("yyyyMMddHHmmssfff"), layout)
        {
        }

        public Page(string pageCreateTime, NodeLayout layout)
        {
            PageCreateTime = pageCreateTime;
            Layout = layout;
        }

        public string PageCreateTime { get; private set; }
        internal NodeLayout Layout { get; private set; }

        /// <summary>
        /// A new list holding the layout, so it still holds the ink after the page is cleared.
        /// </summary>
        public List<Node> GetNodeList()
        {
            return new List<Node> { Layout };
        }

        /// <summary>
        /// Lays out on this page every stroke found in the nodes, e.g. those of an earlier page.
        /// </summary>
        public void AddNodeList(List<Node> nodes)
        {
            foreach (StrokeNode stroke in nodes.SelectMany(n => n.Flatten()).OfType<StrokeNode>().ToList())
            {
                Layout.AddStroke(stroke);
            }
        }
    }
}
