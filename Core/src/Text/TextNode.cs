/*
 * A leaf node holding a run of plain text.
 */
namespace Core.Text
{
    public class TextNode : Node
    {
        public string Text { get; set; }
    }
}
