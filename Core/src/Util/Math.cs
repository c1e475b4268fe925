/*
 * Numeric helpers: clamping, converting between inches and display units by pixels per inch,
 * comparing floats within a tolerance, parsing floats without exceptions, converting between
 * degrees and radians, and rotating points about the origin.
 */
using System;

namespace Core.Util
{
    public static class Math
    {
        public const float MmPerInch = 25.4f;
            
        /// <summary>
        /// Returns min when val is below it, max when val is above it, and val otherwise; for
        /// example, 5.Clamp(0, 3) gives 3.
        /// </summary>
        public static T Clamp<T>(this T val, T min, T max) where T : IComparable<T>
        {
            if (val.CompareTo(min) < 0) return min;
            else if (val.CompareTo(max) > 0) return max;
            else return val;
        }

        /// <summary>
        /// Display length is inches times ppi; for example, 2 inches at 96 ppi gives 192.
        /// </summary>
        public static float GetDisplayLengthFromInches(float lengthInInches, float ppi)
        {
            return ppi * lengthInInches;
        }

        /// <summary>
        /// The inverse of the above: 192 at 96 ppi gives 2 inches. A ppi of zero gives infinity or
        /// NaN under float rules.
        /// </summary>
        public static float GetInchesLengthFromDisplay(float lengthInDisplay, float ppi)
        {
            return lengthInDisplay / ppi;
        }


        /// <summary>
        /// Width and height are converted separately, each by the matching axis of ppi.
        /// </summary>
        public static Drawing.Size GetDisplaySizeFromInches(Drawing.Size sizeInInches, Drawing.Size ppi)
        {
            return new Drawing.Size(GetDisplayLengthFromInches(sizeInInches.Width, ppi.Width),
                GetDisplayLengthFromInches(sizeInInches.Height, ppi.Height));
        }

        public static Drawing.Size GetInchesFromDisplaySize( Drawing.Size sizeInDisplay, Drawing.Size ppi, float viewScale = 1)
        {
            return new Drawing.Size(GetInchesLengthFromDisplay(sizeInDisplay.Width, ppi.Width),
                GetInchesLengthFromDisplay(sizeInDisplay.Height, ppi.Height));
        }

        /// <summary>
        ///     Returns whether two floating point numbers are within an epsilon of one another.
        /// </summary>
        public static bool AreEquivalent(this float a, float b, float epsilon = 0.001f)
        {
            return System.Math.Abs(a - b) <= epsilon;
        }

        public static float? GetFloat(this string input)
        {
            // Null, empty or unparsable text all give null, so callers never see an exception.
            if (string.IsNullOrEmpty(input))
            {
                return null;
            }

            float val;
            return float.TryParse(input, out val) ? (float?) val : null;
        }

        public static double ToRadians(this double degrees)
        {
            return degrees*System.Math.PI/180.0;
        }

        public static float ToRadians(this float degrees)
        {
            return degrees*(float) System.Math.PI/180f;
        }

        public static double ToDegrees(this double radians)
        {
            return radians*180.0/System.Math.PI;
        }

        public static float ToDegrees(this float radians)
        {
            return radians*180f/(float) System.Math.PI;
        }

        /// <summary>
        /// Applies the 2D rotation matrix about the origin; for example, (1, 0) rotated by π/2
        /// gives about (0, 1).
        /// </summary>
        public static Drawing.Point Rotate(this Drawing.Point point, float radians)
        {
            var cos = (float) System.Math.Cos(radians);
            var sin = (float) System.Math.Sin(radians);

            return new Drawing.Point(point.X*cos - point.Y*sin, point.X*sin + point.Y*cos);
        }

    }
}
