/*
 * Point and Size are float value types compared field by field with exact equality, so values that
 * differ only by float rounding are unequal; the two enums give the alignments that text and image
 * elements use.
 */
namespace Core.Drawing
{
    public struct Point
    {
        public Point(float x, float y)
        {
            X = x;
            Y = y;
        }

        public float X { get; set; }

        public float Y { get; set; }

        public static bool operator ==(Point lhs, Point rhs) => lhs.X == rhs.X && lhs.Y == rhs.Y;

        public static bool operator !=(Point lhs, Point rhs) => !(lhs == rhs);

        public override bool Equals(object obj) => obj is Point && this == (Point)obj;

        /// <summary>
        /// Multiplying one hash before the xor keeps (1, 2) and (2, 1) from always sharing a hash,
        /// as a plain xor of the two would.
        /// </summary>
        public override int GetHashCode() => X.GetHashCode() ^ (Y.GetHashCode() * 397);
    }

    public struct Size
    {
        public Size(float width, float height)
        {
            Width = width;
            Height = height;
        }

        public float Width { get; set; }

        public float Height { get; set; }

        /// <summary>
        /// Width and height swapped, as a quarter turn gives.
        /// </summary>
        public Size Inverse() => new Size(Height, Width);

        public static bool operator ==(Size lhs, Size rhs) => lhs.Width == rhs.Width && lhs.Height == rhs.Height;

        public static bool operator !=(Size lhs, Size rhs) => !(lhs == rhs);

        public override bool Equals(object obj) => obj is Size && this == (Size)obj;

        public override int GetHashCode() => Width.GetHashCode() ^ (Height.GetHashCode() * 397);
    }

    public enum HorizontalAlignment
    {
        Left,
        Center,
        Right
    }

    public enum VerticalAlignment
    {
        Top,
        Center,
        Bottom
    }
}
