using System;

namespace com.evritra.utilities.Utility
{
    /// <summary>
    /// Compares floats read from text, where two values closer than Epsilon count as equal.
    /// </summary>
    public static class FloatUtility
    {
        public const float Epsilon = 0.0001f;

        public static bool LessThan(float a, float b)
        {
            return a < b - Epsilon;
        }

        public static bool GreaterThan(float a, float b)
        {
            return a > b + Epsilon;
        }
    }
}
