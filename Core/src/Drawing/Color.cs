/*
 * Holds an ARGB colour as four bytes and converts it to and from hex text; Parse reads back what
 * ToString writes, so a colour stored as text keeps its value. Equality compares all four
 * channels, and the hash packs them into one int.
 */
using System.Globalization;

namespace Core.Drawing
{
    public struct Color
    {
        public byte A { get; set; }

        public byte R { get; set; }

        public byte G { get; set; }

        public byte B { get; set; }

        public static Color Transparent => FromArgb(0, 255, 255, 255);

        public static Color FromArgb(byte a, byte r, byte g, byte b) => new Color { A = a, R = r, G = g, B = b };

        /// <summary>
        /// Reads "#RRGGBB" or "#AARRGGBB"; null for null, empty or any other text.
        /// </summary>
        public static Color? Parse(string text)
        {
            if (string.IsNullOrEmpty(text) || text[0] != '#' || (text.Length != 7 && text.Length != 9))
            {
                return null;
            }
            uint value;
            if (!uint.TryParse(text.Substring(1), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out value))
            {
                return null;
            }
            // Six hex digits carry no alpha, so the colour is opaque; with eight, the top byte is
            // alpha. For "#80FF0000", value is 0x80FF0000, giving A 128, R 255, G 0 and B 0, since
            // each byte cast keeps the low eight bits of its shift.
            var alpha = text.Length == 7 ? (byte)255 : (byte)(value >> 24);
            return FromArgb(alpha, (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }

        /// <summary>
        /// "#AARRGGBB", which Parse reads back.
        /// </summary>
        public override string ToString() => $"#{A:X2}{R:X2}{G:X2}{B:X2}";

        public static bool operator ==(Color lhs, Color rhs) => lhs.A == rhs.A && lhs.R == rhs.R && lhs.G == rhs.G && lhs.B == rhs.B;

        public static bool operator !=(Color lhs, Color rhs) => !(lhs == rhs);

        public override bool Equals(object obj) => obj is Color && this == (Color)obj;

        public override int GetHashCode() => (A << 24) | (R << 16) | (G << 8) | B;
    }
}
