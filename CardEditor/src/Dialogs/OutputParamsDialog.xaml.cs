/*
 * Lets the user edit an OutputParams object in place: resolution (96, 300 or a typed value),
 * bleed, image format and card orientation. Control handlers write straight into the object, while
 * UpdateControls does the reverse, copying the object's values into the controls once the window
 * has loaded, or when a new object is assigned after that. The object is assigned only after
 * InitializeComponent, so any handler that fires while the XAML is being built sees a null
 * OutputParams and returns early. RequiredOrientations decides whether the orientation buttons
 * drive the front or the back orientation, and whether the back can be flipped relative to the
 * front.
 */
using Core.Util;
using System;
using System.Windows;
using System.Windows.Controls;

using Ppi = System.Nullable<float>;

namespace CardEditor.Dialogs
{
    /// <summary>
    /// Interaction logic for OutputParamsDialog.xaml
    /// </summary>
    public partial class OutputParamsDialog : Window, Splat.IEnableLogger
    {
        /// <summary>
        /// Assigning a new object refreshes the controls only once the window is loaded; before
        /// that, LoadedHandler does the refresh. Null is rejected, so after construction this
        /// property is never null.
        /// </summary>
        public Core.Drawing.OutputParams OutputParams
        {
            get
            {
                return _outputParams;
            }
            set
            {
                if (value == null)
                {
                    throw new ArgumentNullException("value");
                }

                _outputParams = value;
                if (IsLoaded)
                {
                    UpdateControls();
                }
            }
        }

        public Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations RequiredOrientations
        {
            get { return _requiredOrientations; }
            set
            {
                _requiredOrientations = value;
                // The flip option is shown and enabled only for Both, since flipping relates the
                // back orientation to the front one.
                FlipBackLayout.IsEnabled = value == Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations.Both;
                FlipBackLayout.Visibility = (value == Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations.Both ? Visibility.Visible : Visibility.Collapsed);
            }
        }

        private Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations _requiredOrientations;
        private Core.Drawing.OutputParams _outputParams;
        
        public string StartPath { get; set; }

        public OutputParamsDialog(Core.Drawing.OutputParams initialParams)
        {
            if (initialParams == null)
            {
                throw new ArgumentNullException("initialParams");
            }
            // InitializeComponent runs before the field is set, which is why the event handlers
            // test OutputParams for null.
            InitializeComponent();
            _outputParams = initialParams;
        }

        private void ScreenRez_CheckedHandler(object sender, RoutedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            OutputParams.Ppi = 96.0f;
            // Re-enables OK in case SetPpi had disabled it for a custom value that gave no number.
            if (OkButton != null)
            {
                OkButton.IsEnabled = true;
            }
        }

        private void PrintRez_CheckedHandler(object sender, RoutedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            OutputParams.Ppi = 300.0f;
            if (OkButton != null)
            {
                OkButton.IsEnabled = true;
            }
        }

        private void CustomRez_CheckedHandler(object sender, RoutedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            // Switching back to the custom option re-reads the text box, so its value replaces the
            // 96 or 300 set by the other options.
            SetPpi(CustomRezValue.Text.GetFloat());
        }

        private void CustomRezValue_TextChangedHandler(object sender, TextChangedEventArgs args)
        {
            if (OutputParams == null)
            {
                return;
            }

            SetPpi(CustomRezValue.Text.GetFloat());
        }

        private void OrientationChangedHandler(object sender, RoutedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            UpdateOrientations();
        }

        private void OkButton_ClickHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void IncludeBleed_ClickHandler(object sender, RoutedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            OutputParams.IncludeBleed = IncludeBleed.IsChecked.IsValidAndTrue();
        }

        private void LoadedHandler(object sender, RoutedEventArgs e)
        {
            // The items must exist before UpdateControls runs, because it selects the format by
            // matching each item's Tag against OutputParams.Format.
            Core.Drawing.Image.OutputImageFormats.ForEach(format =>
                FormatComboBox.Items.Add(new ComboBoxItem { Tag = format, Content = Enum.GetName(typeof(Core.Drawing.Image.Format), format) })
            );

            UpdateControls();
        }

        private void FormatComboBox_SelectionChangedHandler(object sender, SelectionChangedEventArgs e)
        {
            if (OutputParams == null)
            {
                return;
            }

            var item = FormatComboBox.SelectedItem as ComboBoxItem;
            // Tag holds the Format value stored by LoadedHandler; the displayed Content is only
            // its enum name.
            OutputParams.Format = (Core.Drawing.Image.Format)item.Tag;
        }

        /// <summary>
        /// A value enables OK and is stored, e.g. text "600" sets Ppi to 600. No value disables OK
        /// and leaves the previous Ppi in place, so the dialog cannot be confirmed while the custom
        /// text gives no number.
        /// </summary>
        private void SetPpi(Ppi ppi)
        {
            if (ppi.HasValue)
            {
                OkButton.IsEnabled = true;
                OutputParams.Ppi = ppi.Value;
            }
            else
            {
                OkButton.IsEnabled = false;
            }
        }

        private void UpdateOrientations()
        {
            // For back-only output the buttons set the back orientation directly; otherwise they
            // set the front, and the back is derived from it.
            if (_requiredOrientations == Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations.BackOnly)
            {
                // BackOrientation and FrontOrientation are fields, so passing them by ref lets
                // UpdateBaseOrientation write into the OutputParams object directly.
                UpdateBaseOrientation(ref OutputParams.BackOrientation);
            }
            else
            {
                UpdateBaseOrientation(ref OutputParams.FrontOrientation);
                UpdateBackOrientation();
            }
        }

        private void UpdateBaseOrientation(ref Core.Drawing.OutputParams.Orientation orientation)
        {
            // If no orientation button is checked, the orientation is left unchanged.
            if (Orient0.IsChecked.IsValidAndTrue())
            {
                orientation = Core.Drawing.OutputParams.Orientation.NoRotation;
            }
            else if (Orient90.IsChecked.IsValidAndTrue())
            {
                orientation = Core.Drawing.OutputParams.Orientation.Rotation90;
            }
            else if (Orient180.IsChecked.IsValidAndTrue())
            {
                orientation = Core.Drawing.OutputParams.Orientation.Rotation180;
            }
            else if (Orient270.IsChecked.IsValidAndTrue())
            {
                orientation = Core.Drawing.OutputParams.Orientation.Rotation270;
            }
        }

        /// <summary>
        /// With the flip box checked, the back becomes the counterpart of the front given by
        /// GetFlippedOrientation; otherwise it matches the front.
        /// </summary>
        private void UpdateBackOrientation()
        {
            // FlipBackLayout can be null here since callbacks occur in the constructor for OutputParamsDialog
            OutputParams.BackOrientation = FlipBackLayout != null && FlipBackLayout.IsChecked.IsValidAndTrue()
                ? Core.Drawing.OutputParams.GetFlippedOrientation(OutputParams.FrontOrientation)
                : OutputParams.FrontOrientation;
        }

        private void UpdateControls()
        {
            // Values that AreEquivalent finds equal to 96 or 300 select the preset buttons. Any
            // other value is shown as custom text in the invariant culture, e.g. 150 gives "150".
            if (OutputParams.Ppi.AreEquivalent(96.0f))
            {
                ScreenRez.IsChecked = true;
            }
            else if (OutputParams.Ppi.AreEquivalent(300.0f))
            {
                PrintRez.IsChecked = true;
            }
            else
            {
                CustomRez.IsChecked = true;
                CustomRezValue.Text = OutputParams.Ppi.ToString(System.Globalization.CultureInfo.InvariantCulture);
            }

            IncludeBleed.IsChecked = OutputParams.IncludeBleed;

            // Mirrors UpdateOrientations: back-only output shows the back orientation, otherwise
            // the front, and the flip box shows whether the back is the flipped front.
            var currentOrientation = default(Core.Drawing.OutputParams.Orientation);
            if (_requiredOrientations == Core.View_Models.Data_Set.DataSetViewModel.RequiredOrientations.BackOnly)
            {
                currentOrientation = OutputParams.BackOrientation;
            }
            else
            {
                currentOrientation = OutputParams.FrontOrientation;
                FlipBackLayout.IsChecked = OutputParams.IsFlippedOrientation(OutputParams.FrontOrientation, OutputParams.BackOrientation);
            }

            // An orientation outside these four cases leaves every button as it was.
            switch (currentOrientation)
            {
                case Core.Drawing.OutputParams.Orientation.NoRotation:
                    Orient0.IsChecked = true;
                    break;
                case Core.Drawing.OutputParams.Orientation.Rotation90:
                    Orient90.IsChecked = true;
                    break;
                case Core.Drawing.OutputParams.Orientation.Rotation180:
                    Orient180.IsChecked = true;
                    break;
                case Core.Drawing.OutputParams.Orientation.Rotation270:
                    Orient270.IsChecked = true;
                    break;
            }

            // If no item's format matches, the current selection is kept.
            foreach (ComboBoxItem item in FormatComboBox.Items)
            {
                if ((Core.Drawing.Image.Format)item.Tag == OutputParams.Format)
                {
                    FormatComboBox.SelectedItem = item;
                    break;
                }
            }
        }
    }
}
