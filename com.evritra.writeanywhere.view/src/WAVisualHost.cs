using System.Windows;
using System.Windows.Media;

namespace com.evritra.writeanywhere.view
{
    /// <summary>
    /// Holds the drawing visuals of a canvas's graphic elements; input passes through it to the canvas.
    /// </summary>
    public class WAVisualHost : FrameworkElement
    {
        public WAVisualHost()
        {
            Children = new VisualCollection(this);
            IsHitTestVisible = false;
        }

        public VisualCollection Children { get; private set; }

        protected override int VisualChildrenCount
        {
            get { return Children.Count; }
        }

        protected override Visual GetVisualChild(int index)
        {
            return Children[index];
        }
    }
}
