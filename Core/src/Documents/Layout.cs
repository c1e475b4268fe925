using System;
using System.Collections.Generic;
using Core.Drawing;

namespace Core.Documents
{
    [Document(".layout", "Layout", "Layouts")]
    public class Layout : IDocument
    {
        /// <summary>
        /// In inches; a new layout is a poker card.
        /// </summary>
        public Size Size { get; set; } = new Size(2.5f, 3.5f);

        /// <summary>
        /// In inches, added on each side.
        /// </summary>
        public Size Bleed { get; set; }

        /// <summary>
        /// Drawn in order, the last on top.
        /// </summary>
        public List<Element> Elements { get; set; } = new List<Element>();
    }

    /// <summary>
    /// A placed element; lengths are in inches, Orientation in degrees.
    /// </summary>
    public abstract class Element
    {
        [Flags]
        public enum RoundedCornersFlags
        {
            None = 0,
            TopLeft = 1,
            TopRight = 2,
            BottomLeft = 4,
            BottomRight = 8
        }

        public Guid Id { get; set; } = Guid.NewGuid();

        public string Name { get; set; } = "";

        /// <summary>
        /// The card field shown in place of the element's own value; empty for none.
        /// </summary>
        public string FieldName { get; set; }

        public Point Origin { get; set; }

        public Size Size { get; set; } = new Size(1, 1);

        public float Orientation { get; set; }

        public float CornerRadius { get; set; }

        public RoundedCornersFlags RoundedCorners { get; set; }
    }

    public class TextElement : Element
    {
        public string Text { get; set; }

        public Font Font { get; set; }

        public Color Color { get; set; } = Color.FromArgb(255, 0, 0, 0);

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }

    public class ImageElement : Element
    {
        /// <summary>
        /// Relative to the workspace root.
        /// </summary>
        public string Path { get; set; }

        public bool Stretch { get; set; }

        public HorizontalAlignment HorizontalAlignment { get; set; }

        public VerticalAlignment VerticalAlignment { get; set; }
    }

    public class ColorElement : Element
    {
        public Color? Color { get; set; }
    }
}
