using System;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Media;

namespace CardEditor.Controls
{
    /// <summary>
    /// A line along the top or bottom of an item, where a dragged item will drop. It adds itself to
    /// the layer and leaves it when disposed.
    /// </summary>
    public class InsertAdorner : Adorner, IDisposable
    {
        private static readonly Pen LinePen = new Pen(Brushes.DodgerBlue, 2);
        private readonly AdornerLayer _layer;

        public InsertAdorner(UIElement adornedElement, AdornerLayer layer) : base(adornedElement)
        {
            _layer = layer;
            IsHitTestVisible = false;
            _layer?.Add(this);
        }

        public bool InTopHalf { get; set; }

        protected override void OnRender(DrawingContext drawingContext)
        {
            var size = AdornedElement.RenderSize;
            var y = InTopHalf ? 0 : size.Height;
            drawingContext.DrawLine(LinePen, new Point(0, y), new Point(size.Width, y));
        }

        public void Dispose()
        {
            _layer?.Remove(this);
        }
    }
}
