namespace CardEditor.Views.Layout
{
    using Core.Drawing;
    using Core.Util;
    using Core.View_Models.Layout;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics.CodeAnalysis;
    using System.Globalization;
    using System.Reactive.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Media;
    using ReactiveUI;
    using Color = Core.Drawing.Color;
    using Point = Core.Drawing.Point;
    using Size = Core.Drawing.Size;

    [SuppressMessage("We don't care because we don't need a default constructor", "CA1053")]
    public partial class ColorElementPropertiesView : UserControl, IViewFor<ColorElementViewModel>, IPropertiesView
    {
        /// <summary>
        /// Registered as a dependency property with no metadata, so setting it through SetValue
        /// alone does not rebind; only the CLR setter below calls BindToViewModel.
        /// </summary>
        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register(
            nameof(ViewModel), typeof(ColorElementViewModel), typeof(ColorElementPropertiesView));

        /// <summary>
        /// Every subscription made in BindToViewModel lands here; Dispose releases them all, so
        /// each bind call must add its handles to this list.
        /// </summary>
        private readonly List<IDisposable> _disposables = new List<IDisposable>();

        public ColorElementPropertiesView()
        {
            InitializeComponent();
            // DataContext follows ViewModel so any XAML bindings see the same instance the
            // code-behind subscribes to.
            this.WhenAnyValue(_ => _.ViewModel).BindTo(this, _ => _.DataContext);
        }

        [SuppressMessage("We don't care because we are forced to do this via IViewFor", "CA1033")]
        object IViewFor.ViewModel
        {
            get => ViewModel;
            set => ViewModel = (ColorElementViewModel)value;
        }

        public ColorElementViewModel ViewModel
        {
            get => (ColorElementViewModel)GetValue(ViewModelProperty);
            // Each assignment adds a fresh set of subscriptions without removing earlier ones;
            // assigning a second view model leaves the first one's subscriptions live until
            // Dispose.
            set
            {
                SetValue(ViewModelProperty, value);
                // BindToViewModel dereferences ViewModel right away, so assigning null here throws
                // inside the bind methods.
                BindToViewModel();
            }
        }

        public void Dispose()
        {
            // Disposing twice is harmless because the list is emptied afterwards.
            _disposables.ForEach(d => d.Dispose());
            _disposables.Clear();
        }

        private void BindToViewModel()
        {
            // Set up bindings for linked fields.

            // For positions and sizes we're basically only binding one-way due to transform issues, so we want to
            // make sure we update the text values whenever the view model value updates, but we also want to convert
            // the text when the user changes it. This means we need to make sure our numbers in the text are
            // formatted properly, and have the convenience of always updating when the user changes text.
            BindOrigin();
            BindSize();
            BindOrientation();
            BindCornerRadius();

            // The field name is pretty simple as well - if the view model updates, update the text, if text changes,
            // update the model every 3/4 of a second (but updating needs to happen on the main thread).
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.FieldName).DistinctUntilChanged()
                .Subscribe(fieldName => FieldName.Text = fieldName!));

            // Unlike the numeric fields, the throttle runs on the default scheduler and ObserveOn
            // moves the result back to the UI thread before the view model is written.
            // DistinctUntilChanged sits after the throttle, so only a settled value that differs
            // from the last settled one is pushed.
            _disposables.Add(this.WhenAnyValue(v => v.FieldName.Text).Throttle(TimeSpan.FromSeconds(0.75))
                .ObserveOn(RxApp.MainThreadScheduler).DistinctUntilChanged()
                .Subscribe(fieldName => ViewModel!.FieldName = fieldName));

            // Fires once on subscription with the current value, so the picker starts in the right
            // enabled state.
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.IsBoundToField)
               .Subscribe(isBound =>
               {
                   // Can't modify the color unless it's not bound to a field
                   ColorPicker.IsEnabled = !isBound;
                   ColorPickerLabel.IsEnabled = !isBound;
                   ColorPickerLabel.Foreground = new SolidColorBrush(isBound ? Colors.Gray : Colors.Black);
               }));

            // For the actual color picker element, the control and the view model update each other, but only
            // when there is an actual color to pass along.
            BindColor();
        }

        private void BindOrigin()
        {
            // Fills the text boxes before the text subscription below starts, so its first
            // throttled value is the model's own position rather than empty text.
            SetPositionText(ViewModel!.Origin);
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.Origin).Subscribe(SetPositionText));

            // Both boxes are combined; if either fails to parse after the 0.75 s pause, nothing is
            // written and the model keeps its last good value. Parsing uses the current culture,
            // matching the "0.###" formatting used when writing the text back.
            _disposables.Add(this.WhenAnyValue(v => v.LeftEntry.Text, v => v.TopEntry.Text)
               .Throttle(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler)
               .Select(posTuple => float.TryParse(posTuple.Item1, out var x) && float.TryParse(posTuple.Item2, out var y)
                   ? new Point(x, y)
                   : (Point?)null)
               .Where(origin => origin.HasValue)
               .Subscribe(origin =>
               {
                   if (!origin.HasValue)
                   {
                       throw new NullReferenceException("Somehow ended up with a null origin even though we should have filtered it out");
                   }

                   ViewModel!.Origin = origin.Value;
               }));
        }

        private void BindSize()
        {
            SetSizeText(ViewModel!.Size);
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.Size).Subscribe(SetSizeText));

            // Same rule as the origin: both width and height must parse, otherwise the pair is
            // dropped. Negative values are not filtered here.
            _disposables.Add(this.WhenAnyValue(v => v.WidthEntry.Text, v => v.HeightEntry.Text)
                .Throttle(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler)
                .Select(sizeTuple => float.TryParse(sizeTuple.Item1, out var x) && float.TryParse(sizeTuple.Item2, out var y)
                    ? new Size(x, y)
                    : (Size?)null)
                .Where(size => size.HasValue)
                .Subscribe(size =>
                {
                    if (!size.HasValue)
                    {
                        throw new NullReferenceException("Somehow ended up with a null size even though we should have filtered it out");
                    }

                    ViewModel!.Size = size.Value;
                }));
        }

        private void BindOrientation()
        {
            SetOrientationText(ViewModel!.Orientation);
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.Orientation).Subscribe(SetOrientationText));

            _disposables.Add(this.WhenAnyValue(v => v.OrientationEntry.Text)
                .Throttle(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler)
                .Select(orientation => float.TryParse(orientation, out var parsed) ? parsed : (float?)null)
                .Where(angle => angle.HasValue)
                .Subscribe(angle =>
                {
                    if (!angle.HasValue)
                    {
                        throw new NullReferenceException("Somehow ended up with a null orientation even though we should have filtered it out");
                    }

                    ViewModel!.Orientation = angle.Value;
                }));
        }

        private void BindCornerRadius()
        {
            // Value is bound two-way with a little bit of filtering - we don't want it to update when the radius is
            // the same, and we don't want it to update if the value looks invalid. The view of the value also has
            // to be manually updated in a weird binding scenario, so we have to do a little more work here.
            CornerRadiusEntry!.Text = ViewModel!.CornerRadius.ToString("0.###", CultureInfo.CurrentCulture);
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.CornerRadius).DistinctUntilChanged()
                .Subscribe(radius => CornerRadiusEntry.Text = radius.ToString("0.###", CultureInfo.CurrentCulture)));

            _disposables.Add(this.WhenAnyValue(v => v.CornerRadiusEntry.Text)
                .Throttle(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler)
                .Select(radiusText => float.TryParse(radiusText, out var parsed) ? parsed : (float?)null)
                .Where(radius => radius.HasValue && radius.Value >= 0.0f).DistinctUntilChanged()
                .Subscribe(radius =>
                {
                    if (!radius.HasValue)
                    {
                        throw new NullReferenceException("Somehow ended up with a null radius even though we should have filtered it out");
                    }

                    ViewModel!.CornerRadius = radius.Value;
                }));

            // The rounded corners flags are also bound two-way, but we need to do a bit more manual work for
            // conversion since they're technically separate fields.
            SetViewCornerRadiusFlags();
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.RoundedCorners).DistinctUntilChanged()
                .Subscribe(_ => SetViewCornerRadiusFlags()));

            // Four checkboxes are throttled together, so several quick clicks produce one combined
            // flag write after 0.75 s.
            _disposables.Add(this.WhenAnyValue(
                v => v.RoundTopLeft.IsChecked,
                v => v.RoundTopRight.IsChecked,
                v => v.RoundBottomLeft.IsChecked,
                v => v.RoundBottomRight.IsChecked)
               .Throttle(TimeSpan.FromSeconds(0.75), RxApp.MainThreadScheduler)
               .DistinctUntilChanged()
               .Subscribe(_ => SetVmCornerRadiusFlags()));
        }

        private void BindColor()
        {
            // A null model colour starts the picker as transparent, since the picker needs a
            // concrete colour.
            var initialColor = ViewModel!.Color ?? Color.Transparent;
            ColorPicker!.SelectedColor = System.Windows.Media.Color.FromArgb(
                initialColor.A, initialColor.R, initialColor.G, initialColor.B);
            // The picker and the model feed each other; the loop settles because each write
            // carries the same ARGB value back. Null picker selections are never pushed into the
            // model.
            _disposables.Add(this.WhenAnyValue(v => v.ColorPicker.SelectedColor)
               .Where(color => color.HasValue)
               .Subscribe(color =>
               {
                   if (!color.HasValue)
                   {
                       throw new NullReferenceException("Somehow ended up with a null color even though we should have filtered it out");
                   }

                   ViewModel.Color = Color.FromArgb(color.Value.A, color.Value.R, color.Value.G, color.Value.B);
               }));

            // A null model colour leaves the picker showing its previous colour rather than
            // clearing it.
            _disposables.Add(ViewModel.WhenAnyValue(vm => vm.Color)
               .Where(color => color.HasValue)
               .Subscribe(color =>
               {
                   if (!color.HasValue)
                   {
                       throw new NullReferenceException("Somehow ended up with a null color even though we should have filtered it out");
                   }

                   ColorPicker.SelectedColor = CardEditor.Util.Colors.ToMediaColor(color.Value);
               }));
        }

        private void SetSizeText(Size size)
        {
            WidthEntry!.Text = size.Width.ToString("0.###", CultureInfo.CurrentCulture);
            HeightEntry!.Text = size.Height.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private void SetPositionText(Point pos)
        {
            LeftEntry!.Text = pos.X.ToString("0.###", CultureInfo.CurrentCulture);
            TopEntry!.Text = pos.Y.ToString("0.###", CultureInfo.CurrentCulture);
        }

        private void SetOrientationText(float orientation)
            => OrientationEntry!.Text = orientation.ToString("0.###", CultureInfo.CurrentCulture);

        private void SetViewCornerRadiusFlags()
        {
            RoundTopLeft!.IsChecked = (ViewModel!.RoundedCorners & ElementViewModel.RoundedCornersFlags.TopLeft) != 0;
            RoundTopRight!.IsChecked = (ViewModel.RoundedCorners & ElementViewModel.RoundedCornersFlags.TopRight) != 0;
            RoundBottomLeft!.IsChecked = (ViewModel.RoundedCorners & ElementViewModel.RoundedCornersFlags.BottomLeft) != 0;
            RoundBottomRight!.IsChecked = (ViewModel.RoundedCorners & ElementViewModel.RoundedCornersFlags.BottomRight) != 0;
        }

        /// <summary>
        /// Rebuilds the whole flag set from the four boxes; an unchecked or indeterminate box
        /// clears its bit, since IsValidAndTrue is needed for each to be set.
        /// </summary>
        private void SetVmCornerRadiusFlags()
        {
            var flags = ElementViewModel.RoundedCornersFlags.None;
            if (RoundTopLeft!.IsChecked.IsValidAndTrue())
            {
                flags |= ElementViewModel.RoundedCornersFlags.TopLeft;
            }

            if (RoundTopRight!.IsChecked.IsValidAndTrue())
            {
                flags |= ElementViewModel.RoundedCornersFlags.TopRight;
            }

            if (RoundBottomLeft!.IsChecked.IsValidAndTrue())
            {
                flags |= ElementViewModel.RoundedCornersFlags.BottomLeft;
            }

            if (RoundBottomRight!.IsChecked.IsValidAndTrue())
            {
                flags |= ElementViewModel.RoundedCornersFlags.BottomRight;
            }

            ViewModel!.RoundedCorners = flags;
        }
    }
}
