/*
 * Rebuilds a WPF canvas from a card preview view model. Each field preview becomes a coloured
 * border, an image or a wrapped text block, sized and placed by multiplying its inch values by the
 * preview's Ppi and offset by the bleed when that is included. Changes to the view model, its
 * field list or any field item, and in the editor each element's editor visibility, all go through
 * ScheduleRender, which merges them into one queued redraw. Each redraw replaces the subscriptions
 * taken by the previous one, so only the currently drawn fields are watched.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;
using CardEditor.Util;
using Core.Text;
using Core.View_Models.Card_Preview;
using Core.View_Models.Layout;
using ReactiveUI;
using Splat;

namespace CardEditor.Views.Card_Preview
{
    /// <summary>
    /// Draws a card preview: each element's preview placed in inches times the preview's Ppi, in
    /// layout order. It redraws on the dispatcher after any change, or at once with ForceRender.
    /// </summary>
    public class CardPreviewView : UserControl
    {
        private readonly Canvas _canvas = new Canvas { ClipToBounds = true, Background = Brushes.White };
        /// <summary>
        /// Holds the subscriptions to the current view model. Assigning a new set disposes the old
        /// one, so a replaced view model no longer schedules redraws.
        /// </summary>
        private readonly SerialDisposable _viewModelChanges = new SerialDisposable();
        /// <summary>
        /// Holds the subscriptions taken during the last Render, namely editor visibility and text
        /// parse trees. Each Render swaps in a fresh set, so elements from earlier renders stop
        /// triggering redraws.
        /// </summary>
        private readonly SerialDisposable _renderChanges = new SerialDisposable();
        private CardPreviewViewModel _viewModel;
        /// <summary>
        /// True while a redraw is queued but has not yet run.
        /// </summary>
        private bool _renderPending;

        public CardPreviewView()
        {
            Content = _canvas;
        }

        public CardPreviewViewModel ViewModel
        {
            get { return _viewModel; }
            set
            {
                _viewModel = value;
                // A null view model drops every subscription. The render scheduled next then
                // clears the canvas and sizes the view to zero.
                _viewModelChanges.Disposable = value == null ? null : new CompositeDisposable(
                    Observable.FromEventPattern(value, nameof(value.PropertyChanged)).Subscribe(_ => ScheduleRender()),
                    value.PreviewFields.Changed.Subscribe(_ => ScheduleRender()),
                    value.PreviewFields.ItemChanged.Subscribe(_ => ScheduleRender()));
                ScheduleRender();
            }
        }

        /// <summary>
        /// In the layout editor, elements hidden in the editor are not drawn, and hiding or showing
        /// one draws the preview again.
        /// </summary>
        public bool IsEditor { get; set; }

        /// <summary>
        /// Draws now and lays the view out, for rendering it off screen. A view never placed in a
        /// window is initialized first, so its template puts the canvas in its visual tree.
        /// </summary>
        public void ForceRender()
        {
            if (!IsInitialized)
            {
                BeginInit();
                EndInit();
            }
            Render();
            // Measure and Arrange use the Width and Height that Render has just set from
            // DisplaySize and Ppi.
            Measure(new Size(Width, Height));
            Arrange(new Rect(0, 0, Width, Height));
            UpdateLayout();
        }

        private void ScheduleRender()
        {
            // Coalesces changes: ten property changes raised in one dispatcher turn queue a single
            // Render.
            if (_renderPending)
            {
                return;
            }
            _renderPending = true;
            Dispatcher.BeginInvoke(new Action(() =>
            {
                // The flag is cleared before drawing, so a change raised during Render queues
                // another pass instead of being lost.
                _renderPending = false;
                Render();
            }));
        }

        private void Render()
        {
            // Clearing first means a view model without a layout leaves an empty canvas.
            _canvas.Children.Clear();
            var viewModel = ViewModel;
            if (viewModel?.LayoutViewModel == null)
            {
                Width = Height = 0;
                return;
            }
            var ppi = viewModel.Ppi;
            // DisplaySize is in inches: a 2.5 by 3.5 card at 96 by 96 Ppi gives a 240 by 336 view.
            Width = viewModel.DisplaySize.Width * ppi.Width;
            Height = viewModel.DisplaySize.Height * ppi.Height;
            // With bleed included, every origin is shifted by the bleed width and height.
            // Otherwise the offset is zero.
            var bleed = viewModel.IncludeBleed ? viewModel.LayoutViewModel.Bleed : default(Core.Drawing.Size);
            var changes = new CompositeDisposable();
            // Assigning the new set disposes the subscriptions taken by the previous render.
            _renderChanges.Disposable = changes;

            // The loop walks a snapshot of the field list, so changes to the collection during
            // drawing do not disturb it.
            foreach (var preview in viewModel.PreviewFields.ToList())
            {
                if (IsEditor)
                {
                    // Skip(1) drops the value WhenAnyValue emits on subscribe, so only a later
                    // toggle queues a redraw. The subscription is taken even for hidden elements,
                    // so showing one again redraws.
                    changes.Add(preview.ElementViewModel.WhenAnyValue(vm => vm.IsEditorVisible).Skip(1).Subscribe(_ => ScheduleRender()));
                    if (!preview.ElementViewModel.IsEditorVisible)
                    {
                        continue;
                    }
                }
                var width = preview.Size.Width * ppi.Width;
                var height = preview.Size.Height * ppi.Height;
                FrameworkElement element;
                try
                {
                    // Font sizes are scaled by the vertical ppi.
                    element = CreateElement(preview, ppi.Height, changes);
                }
                catch (InvalidOperationException)
                {
                    // Card text was parsed again while it was being read; the parse raises a
                    // change, which draws it again.
                    continue;
                }
                element.Width = width;
                element.Height = height;
                // Worked example: origin (0.25, 0.5) with bleed (0.125, 0.125) at 96 ppi places
                // the element at (36, 60).
                Canvas.SetLeft(element, (preview.Origin.X + bleed.Width) * ppi.Width);
                Canvas.SetTop(element, (preview.Origin.Y + bleed.Height) * ppi.Height);
                // Orientation is applied in degrees about the element's centre.
                element.RenderTransform = new RotateTransform(preview.Orientation, width / 2, height / 2);
                // The corner radius is scaled by the horizontal ppi only.
                element.Clip = GetCornersClip(width, height, preview.CornerRadius * ppi.Width, preview.RoundedCorners);
                _canvas.Children.Add(element);
            }
        }

        /// <summary>
        /// Builds the WPF element for one field preview by its runtime type. Image and text are
        /// wrapped in a Grid so their alignments take effect inside the fixed width and height
        /// Render gives the element. Text also adds a parse-tree subscription to the render's set.
        /// Any other type throws InvalidOperationException, which Render catches and skips.
        /// </summary>
        private FrameworkElement CreateElement(BaseFieldPreviewViewModel preview, double ppi, CompositeDisposable changes)
        {
            switch (preview)
            {
                case ColorFieldPreviewViewModel color:
                    return new Border { Background = new SolidColorBrush(color.Color.ToMediaColor()) };
                case ImageFieldPreviewViewModel image:
                    return new Grid
                    {
                        Children =
                        {
                            new Image
                            {
                                Source = image.Image?.ToNative(),
                                Stretch = image.Stretch ? Stretch.Fill : Stretch.Uniform,
                                HorizontalAlignment = (HorizontalAlignment)image.HorizontalAlignment,
                                VerticalAlignment = (VerticalAlignment)image.VerticalAlignment
                            }
                        }
                    };
                case TextFieldPreviewViewModel text:
                    changes.Add(text.ParseTree.Children.Changed.Subscribe(_ => ScheduleRender()));
                    // Font sizes are multiplied by the same per-inch factor as the geometry.
                    var fontSize = Util.Fonts.GetFontSizeOrDefault(text.Font) * ppi;
                    var block = new TextBlock
                    {
                        TextWrapping = TextWrapping.Wrap,
                        FontFamily = Util.Fonts.GetFontFamilyOrDefault(text.Font),
                        FontSize = fontSize,
                        FontWeight = text.Font?.Bold == true ? FontWeights.Bold : FontWeights.Normal,
                        FontStyle = text.Font?.Italics == true ? FontStyles.Italic : FontStyles.Normal,
                        Foreground = new SolidColorBrush(text.Color.ToMediaColor()),
                        TextAlignment = text.HorizontalAlignment == Core.Drawing.HorizontalAlignment.Center ? TextAlignment.Center
                            : text.HorizontalAlignment == Core.Drawing.HorizontalAlignment.Right ? TextAlignment.Right : TextAlignment.Left,
                        VerticalAlignment = (VerticalAlignment)text.VerticalAlignment
                    };
                    block.Inlines.AddRange(CreateInlines(text.ParseTree, fontSize, ppi));
                    return new Grid { Children = { block } };
                default:
                    throw new InvalidOperationException($"Cannot draw {preview.GetType().Name}");
            }
        }

        /// <summary>
        /// Runs for text, spans for font changes, and glyph images as tall as the font.
        /// </summary>
        private static IEnumerable<Inline> CreateInlines(Container container, double fontSize, double ppi)
        {
            // Walks a snapshot of the children and recurses into font spans. Nodes of any other
            // type produce nothing.
            foreach (var node in container.Children.ToList())
            {
                switch (node)
                {
                    case TextNode text:
                        yield return new Run(text.Text);
                        break;
                    case FontSpan fontSpan:
                        var span = new Span();
                        // A font part that is not set leaves the span's property unset, so the
                        // span inherits it from the enclosing span or the TextBlock.
                        var family = Util.Fonts.GetFontFamily(fontSpan.Font);
                        if (family != null)
                        {
                            span.FontFamily = family;
                        }
                        if (fontSpan.Font.Size.HasValue)
                        {
                            span.FontSize = fontSpan.Font.Size.Value * ppi;
                        }
                        if (fontSpan.Font.Bold.HasValue)
                        {
                            span.FontWeight = fontSpan.Font.Bold.Value ? FontWeights.Bold : FontWeights.Normal;
                        }
                        if (fontSpan.Font.Italics.HasValue)
                        {
                            span.FontStyle = fontSpan.Font.Italics.Value ? FontStyles.Italic : FontStyles.Normal;
                        }
                        if (fontSpan.Color.HasValue)
                        {
                            span.Foreground = new SolidColorBrush(fontSpan.Color.Value.ToMediaColor());
                        }
                        // Nested glyphs take their height from this span's size when it sets one,
                        // otherwise from the inherited size. A span of size 0.2 at 96 ppi makes
                        // its glyphs 19.2 high.
                        span.Inlines.AddRange(CreateInlines(fontSpan, fontSpan.Font.Size * ppi ?? fontSize, ppi));
                        yield return span;
                        break;
                    case GlyphNode glyph:
                        // Centre baseline alignment centres the glyph on the text line.
                        yield return new InlineUIContainer(new Image { Source = glyph.Glyph?.ToNative(), Height = fontSize })
                        {
                            BaselineAlignment = BaselineAlignment.Center
                        };
                        break;
                }
            }
        }

        /// <summary>
        /// Builds a closed path around the element's rectangle, with a clockwise arc at each
        /// flagged corner and a square corner elsewhere. It returns null, meaning no clip, when
        /// nothing is rounded.
        /// </summary>
        private static Geometry GetCornersClip(double width, double height, double radius, ElementViewModel.RoundedCornersFlags corners)
        {
            // The radius is capped at half the shorter side so opposite arcs cannot overlap:
            // radius 30 on a 40 by 100 element becomes 20.
            radius = Math.Min(radius, Math.Min(width, height) / 2);
            if (radius <= 0 || corners == ElementViewModel.RoundedCornersFlags.None)
            {
                return null;
            }
            double Radius(ElementViewModel.RoundedCornersFlags corner) => corners.HasFlag(corner) ? radius : 0;
            var topLeft = Radius(ElementViewModel.RoundedCornersFlags.TopLeft);
            var topRight = Radius(ElementViewModel.RoundedCornersFlags.TopRight);
            var bottomRight = Radius(ElementViewModel.RoundedCornersFlags.BottomRight);
            var bottomLeft = Radius(ElementViewModel.RoundedCornersFlags.BottomLeft);

            // The path starts just after the top-left arc and runs clockwise. Corner draws the
            // straight edge to the next arc's start, then that arc when its radius is positive.
            var figure = new PathFigure { StartPoint = new Point(topLeft, 0), IsClosed = true };
            void Corner(Point lineEnd, double cornerRadius, Point arcEnd)
            {
                // Strokes do not matter to a clip, only the enclosed area.
                figure.Segments.Add(new LineSegment(lineEnd, false));
                if (cornerRadius > 0)
                {
                    figure.Segments.Add(new ArcSegment(arcEnd, new Size(cornerRadius, cornerRadius), 0, false, SweepDirection.Clockwise, false));
                }
            }
            Corner(new Point(width - topRight, 0), topRight, new Point(width, topRight));
            Corner(new Point(width, height - bottomRight), bottomRight, new Point(width - bottomRight, height));
            Corner(new Point(bottomLeft, height), bottomLeft, new Point(0, height - bottomLeft));
            // The last corner ends at the start point, closing the figure.
            Corner(new Point(0, topLeft), topLeft, new Point(topLeft, 0));
            return new PathGeometry(new[] { figure });
        }
    }
}
