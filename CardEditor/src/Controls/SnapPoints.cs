namespace CardEditor.Controls
{
    /// <summary>
    /// A vertical guide at Value on the canvas, which an element's left edge, centre or right edge
    /// snaps to.
    /// </summary>
    public class HorizontalSnapPoint
    {
        public double Value { get; set; }

        public System.Windows.HorizontalAlignment Alignment { get; set; }
    }

    /// <summary>
    /// A horizontal guide at Value on the canvas, which an element's top edge, centre or bottom
    /// edge snaps to.
    /// </summary>
    public class VerticalSnapPoint
    {
        public double Value { get; set; }

        public System.Windows.VerticalAlignment Alignment { get; set; }
    }
}
