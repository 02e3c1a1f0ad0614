// Stand-in for Syncfusion.Drawing (not served here): the size, point, rectangle and colour values the PDF code uses.
namespace Syncfusion.Drawing
{
    public struct SizeF
    {
        internal SizeF(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }
    }

    public struct PointF
    {
        public PointF(float x, float y)
        {
            X = x;
            Y = y;
        }

        internal float X { get; }

        internal float Y { get; }
    }

    /// <summary>
    /// Only Width can be read from outside, and no property can be set, while the library's
    /// rectangle exposes and sets X, Y, Width and Height.
    /// </summary>
    public struct RectangleF
    {
        public RectangleF(float x, float y, float width, float height)
        {
            X = x;
            Y = y;
            Width = width;
            Height = height;
        }

        internal float X { get; }

        internal float Y { get; }

        public float Width { get; }

        internal float Height { get; }
    }

    public struct Color
    {
        internal Color(byte a, byte r, byte g, byte b)
        {
            A = a;
            R = r;
            G = g;
            B = b;
        }

        public static Color Black => new Color(255, 0, 0, 0);

        internal byte A { get; }

        internal byte R { get; }

        internal byte G { get; }

        internal byte B { get; }
    }
}
