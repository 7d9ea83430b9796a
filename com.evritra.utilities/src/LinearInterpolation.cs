namespace com.evritra.utilities
{
    public static class LinearInterpolation
    {
        /// <summary>A point on the screen, in pixels.</summary>
        public struct Point
        {
            public double X;
            public double Y;
        }
    }
}
