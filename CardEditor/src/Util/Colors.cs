/*
 * Extension methods convert colors both ways between the core drawing type and WPF media colors,
 * copying all four ARGB channels unchanged.
 */
using System.Windows.Media;
using Core.Util;

namespace CardEditor.Util
{
    public static class Colors
    {
        public static Color ToMediaColor(this Core.Drawing.Color color) => Color.FromArgb(color.A, color.R, color.G, color.B);
        public static Core.Drawing.Color ToCoreColor(this Color color) => Core.Drawing.Color.FromArgb(color.A, color.R, color.G, color.B);
    }
}
