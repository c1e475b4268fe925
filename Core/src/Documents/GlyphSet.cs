using System.Collections.Generic;

namespace Core.Documents
{
    [Document(".glyphs", "Glyph Set", "Glyph Sets")]
    public class GlyphSet : IDocument
    {
        public class Glyph
        {
            public string Id { get; set; }

            /// <summary>
            /// The glyph's image, relative to the workspace root.
            /// </summary>
            public string RelativePath { get; set; }
        }

        public List<Glyph> Glyphs { get; set; } = new List<Glyph>();
    }
}
