/*
 * Turns a core font description into a WPF FontFamily by parsing its name with
 * FontFamilyConverter, falling back to the generic sans-serif family, and supplies the core
 * default size when no size is given.
 */
using System;
using System.Windows.Media;
using Core.Util;

namespace CardEditor.Util
{
    public static class Fonts
    {
        public static FontFamily GetFontFamily(Core.Drawing.Font font)
        {
            var converter = new FontFamilyConverter();
            try
            {
                // A null font or an empty name gives null without parsing, and a name the
                // converter rejects with NotSupportedException also gives null.
                return (string.IsNullOrEmpty(font?.Name)) ? null : converter.ConvertFromString(font.Name) as FontFamily;
            }
            catch (NotSupportedException)
            {
                return null;
            }
        }

        public static FontFamily GetFontFamilyOrDefault(Core.Drawing.Font font)
        {
            var family = GetFontFamily(font);
            if (family != null) return family;

            var converter = new FontFamilyConverter();
            // The fallback takes its name from the GDI generic sans-serif family and parses it the
            // same way as a font name.
            return converter.ConvertFromString(System.Drawing.FontFamily.GenericSansSerif.Name) as FontFamily;
        }

        /// <summary>
        /// A missing font or size yields Core.Drawing.Font.DefaultSize.
        /// </summary>
        public static float GetFontSizeOrDefault(Core.Drawing.Font font) => font?.Size ?? Core.Drawing.Font.DefaultSize;
    }
}
