using System.Collections.Generic;
using com.evritra.rallazo.pil.nodes;

namespace com.evritra.rallazo.pil.controller_engine
{
    /// <summary>
    /// Told of the nodes that were added to, changed on or taken off a page, and of a page cleared
    /// or set.
    /// </summary>
    public interface PageUpdateObserver
    {
        void NodeAdded(List<Node> nodelist);
        void NodeUpdated(List<Node> nodelist);
        void NodeRemoved(List<Node> nodelist);
        void PageCleared();
        void SetPageComplete();
    }
}
