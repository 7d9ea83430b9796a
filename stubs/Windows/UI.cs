// Stand-in for the Windows Runtime namespace Windows.UI (no package serves it for net48): an ARGB
// colour value and the named colours the parts use.
namespace Windows.UI
{
    public struct Color
    {
        public byte A { get; set; }
        public byte R { get; set; }
        public byte G { get; set; }
        public byte B { get; set; }

        public static Color FromArgb(byte a, byte r, byte g, byte b)
        {
            return new Color { A = a, R = r, G = g, B = b };
        }

        public static bool operator ==(Color c1, Color c2) { return c1.Equals(c2); }
        public static bool operator !=(Color c1, Color c2) { return !c1.Equals(c2); }
        public override bool Equals(object o) { return o is Color && ((Color)o).GetHashCode() == GetHashCode(); }
        public override int GetHashCode() { return (A << 24) | (R << 16) | (G << 8) | B; }

        /// <summary>
        /// "#AARRGGBB", as the Windows Runtime writes it.
        /// </summary>
        public override string ToString()
        {
            return string.Format("#{0:X2}{1:X2}{2:X2}{3:X2}", A, R, G, B);
        }
    }

    public static class Colors
    {
        public static Color Black { get { return Color.FromArgb(255, 0, 0, 0); } }
        public static Color Red { get { return Color.FromArgb(255, 255, 0, 0); } }
        public static Color White { get { return Color.FromArgb(255, 255, 255, 255); } }
    }
}
