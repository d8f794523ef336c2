// Stand-in for de.BrileTia.Core.Drawing.Color (the maker's framework, not available): an RGB colour, as text #RRGGBB.
namespace de.BrileTia.Core.Drawing
{
    public struct Color
    {
        public Color(byte r, byte g, byte b)
        {
            R = r;
            G = g;
            B = b;
        }

        public byte B { get; }
        public byte G { get; }
        public byte R { get; }

        public override string ToString() => $"#{R:X2}{G:X2}{B:X2}";
    }
}
