/*
 * Holds a font description whose name, size, bold and italic settings can each be left null, with
 * a copy constructor and CopyFrom for duplicating another font's settings. A size, when set, must
 * be positive.
 */
using System;

namespace Core.Drawing
{
    public class Font
    {
        public const float DefaultSize = 0.125f;

        string _name;
        float? _size;

        public string Name
        {
            set { _name = value; }
            get { return _name; }
        }

        public float? Size
        {
            get { return _size; }
            set
            {
                // Null passes through; only a set value of zero or less is rejected.
                if (value.HasValue && value.Value <= 0)
                {
                    throw new ArgumentOutOfRangeException(nameof(value), @"Size must be a positive value");
                }
                _size = value;
            }
        }

        public bool? Bold { get; set; }

        public bool? Italics { get; set; }

        [Newtonsoft.Json.JsonConstructor]
        public Font(string name, float? size = null)
        {
            _name = name;
            Size = size;
        }

        /// <summary>
        /// A null rhs leaves every setting null. FontSpan relies on this to build an empty font.
        /// </summary>
        public Font(Font rhs)
        {
            if ( rhs != null )
            {
                CopyFrom(rhs);
            }
        }

        public void CopyFrom(Font rhs)
        {
            // The copy goes through the Size setter, so it keeps the positive-size check.
            _name = rhs.Name;
            Size = rhs.Size;
            Bold = rhs.Bold;
            Italics = rhs.Italics;
        }
    }
}
