using System;

namespace com.evritra.rallazo.pil.nodes
{
    /// <summary>
    /// A rectangle by its edges, y growing downwards (top is the smaller y). A new one is empty:
    /// its union with another rectangle gives that rectangle.
    /// </summary>
    public class RectF
    {
        protected double left = double.PositiveInfinity, top = double.PositiveInfinity;
        protected double right = double.NegativeInfinity, bottom = double.NegativeInfinity;

        public RectF()
        {
        }

        public RectF(double left, double top, double right, double bottom)
        {
            this.left = left;
            this.top = top;
            this.right = right;
            this.bottom = bottom;
        }

        public double getLeft() { return left; }
        public double getTop() { return top; }
        public double getRight() { return right; }
        public double getBottom() { return bottom; }

        /// <summary>
        /// Grows this rectangle to take in r.
        /// </summary>
        public void union(RectF r)
        {
            left = Math.Min(left, r.left);
            top = Math.Min(top, r.top);
            right = Math.Max(right, r.right);
            bottom = Math.Max(bottom, r.bottom);
        }

        internal bool intersects(RectF r)
        {
            return left <= r.right && r.left <= right && top <= r.bottom && r.top <= bottom;
        }

        internal bool contains(RectF r)
        {
            return left <= r.left && r.right <= right && top <= r.top && r.bottom <= bottom;
        }
    }

    public class BoundingRegion : RectF
    {
        public BoundingRegion()
        {
        }

        public BoundingRegion(double minX, double minY, double maxX, double maxY) : base(minX, minY, maxX, maxY)
        {
        }

        public double getX() { return left; }
        public double getY() { return top; }
        public double getWidth() { return right - left; }
        public double getHeight() { return bottom - top; }
        public double getCenterX() { return (left + right) / 2; }
        public double getCenterY() { return (top + bottom) / 2; }

        /// <summary>
        /// Width and height.
        /// </summary>
        public double[] getDimensions() { return new[] { getWidth(), getHeight() }; }
    }
}
