/*
 * A container node whose children share one font and an optional colour.
 */
namespace Core.Text
{
    public class FontSpan : Container
    {
        /// <summary>
        /// The null cast selects the copy constructor, so every font setting starts out null.
        /// </summary>
        public Drawing.Font Font { get; } = new Drawing.Font((Drawing.Font) null);
        public Drawing.Color? Color { get; set; }
    }
}
