/*
 * Shows an element's origin, size, orientation, corner radius, corner flags and field name in text
 * boxes and check boxes, and refreshes them on every property change of the element. Each edit
 * restarts a timer on the main-thread scheduler, and when it fires WriteValues parses all entries
 * and writes them back. The _showing flag keeps the view's own refresh from counting as an edit.
 * Disposing stops both the change subscription and any pending write.
 */
using System;
using System.Globalization;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using Core.Util;
using Core.View_Models.Layout;
using ReactiveUI;
using Point = Core.Drawing.Point;
using Size = Core.Drawing.Size;

namespace CardEditor.Views.Layout
{
    /// <summary>
    /// The field binding, place, size, orientation and rounded corners of a text or image element,
    /// as the colour element's view shows them. Edits are written 0.75 s after the last keystroke,
    /// a new place or size as one undoable transform.
    /// </summary>
    public partial class ElementGeometryView : UserControl, IDisposable
    {
        private ElementViewModel _viewModel;
        private IDisposable _changes;
        private IDisposable _edits;
        private bool _showing;

        public ElementGeometryView()
        {
            InitializeComponent();
        }

        public ElementViewModel ViewModel
        {
            get => _viewModel;
            set
            {
                // Ends the previous element's subscription and pending write first, so entries
                // typed for the old element are not written to the new one.
                Dispose();
                _viewModel = value;
                _changes = Observable.FromEventPattern(value, nameof(value.PropertyChanged)).Subscribe(_ => ShowValues());
                ShowValues();
            }
        }

        public void Dispose()
        {
            _changes?.Dispose();
            _edits?.Dispose();
        }

        private void ShowValues()
        {
            _showing = true;
            LeftEntry.Text = Format(ViewModel.Origin.X);
            TopEntry.Text = Format(ViewModel.Origin.Y);
            WidthEntry.Text = Format(ViewModel.Size.Width);
            HeightEntry.Text = Format(ViewModel.Size.Height);
            OrientationEntry.Text = Format(ViewModel.Orientation);
            CornerRadiusEntry.Text = Format(ViewModel.CornerRadius);
            RoundTopLeft.IsChecked = ViewModel.RoundedCorners.HasFlag(ElementViewModel.RoundedCornersFlags.TopLeft);
            RoundTopRight.IsChecked = ViewModel.RoundedCorners.HasFlag(ElementViewModel.RoundedCornersFlags.TopRight);
            RoundBottomLeft.IsChecked = ViewModel.RoundedCorners.HasFlag(ElementViewModel.RoundedCornersFlags.BottomLeft);
            RoundBottomRight.IsChecked = ViewModel.RoundedCorners.HasFlag(ElementViewModel.RoundedCornersFlags.BottomRight);
            // The field name is replaced only when it differs. A missing name shows as empty.
            if (FieldName.Text != (ViewModel.FieldName ?? ""))
            {
                FieldName.Text = ViewModel.FieldName ?? "";
            }
            _showing = false;
        }

        /// <summary>
        /// Shows up to three decimals with trailing zeros dropped, in the current culture, which
        /// float.TryParse also uses. So 1.5 shows as "1.5" and 0.12345 as "0.123".
        /// </summary>
        private static string Format(float value) => value.ToString("0.###", CultureInfo.CurrentCulture);

        private void EntryChangedHandler(object sender, RoutedEventArgs args)
        {
            if (_showing || ViewModel == null)
            {
                return;
            }
            // Each change disposes the pending timer and starts a new one, so only the last edit
            // within the delay is written. Typing "1", "2" and "5" quickly writes once, with
            // "125".
            _edits?.Dispose();
            _edits = Observable.Timer(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler).Subscribe(_ => WriteValues());
        }

        /// <summary>
        /// Values that do not parse, and negative radii, are left out.
        /// </summary>
        private void WriteValues()
        {
            // Everything is read before anything is written, since each write shows the values
            // again.
            var element = ViewModel;
            var fieldName = FieldName.Text;
            // The non-short-circuit & runs every TryParse. The transform is written only if all
            // five parse, so one bad box holds back place, size and orientation together.
            var hasTransform = float.TryParse(LeftEntry.Text, out var x) & float.TryParse(TopEntry.Text, out var y)
                & float.TryParse(WidthEntry.Text, out var width) & float.TryParse(HeightEntry.Text, out var height)
                & float.TryParse(OrientationEntry.Text, out var orientation);
            // Only the radius is checked for being negative; && skips that check when parsing
            // fails.
            var hasRadius = float.TryParse(CornerRadiusEntry.Text, out var radius) && radius >= 0;
            var flags = ElementViewModel.RoundedCornersFlags.None;
            // The corner flags are rebuilt from all four boxes on each write.
            flags |= RoundTopLeft.IsChecked.IsValidAndTrue() ? ElementViewModel.RoundedCornersFlags.TopLeft : 0;
            flags |= RoundTopRight.IsChecked.IsValidAndTrue() ? ElementViewModel.RoundedCornersFlags.TopRight : 0;
            flags |= RoundBottomLeft.IsChecked.IsValidAndTrue() ? ElementViewModel.RoundedCornersFlags.BottomLeft : 0;
            flags |= RoundBottomRight.IsChecked.IsValidAndTrue() ? ElementViewModel.RoundedCornersFlags.BottomRight : 0;

            // The field name is written every time, even when empty.
            element.FieldName = fieldName;
            if (hasTransform)
            {
                // Origin, size and orientation are written together between these two calls.
                element.BeginTransform();
                element.Origin = new Point(x, y);
                element.Size = new Size(width, height);
                element.Orientation = orientation;
                element.EndTransform();
            }
            element.RoundedCorners = flags;
            if (hasRadius)
            {
                element.CornerRadius = radius;
            }
        }
    }
}
