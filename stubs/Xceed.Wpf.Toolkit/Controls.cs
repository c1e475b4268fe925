// Stand-in for the two controls of the Extended WPF Toolkit (not served) that the program uses:
// plain working WPF controls with the same names and properties.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://schemas.xceed.com/wpf/xaml/toolkit", "Xceed.Wpf.Toolkit")]

namespace Xceed.Wpf.Toolkit
{
    /// <summary>
    /// A swatch of the selected colour; a click picks another with the system colour dialog.
    /// </summary>
    public class ColorPicker : Button
    {
        public static readonly DependencyProperty SelectedColorProperty = DependencyProperty.Register(
            nameof(SelectedColor), typeof(Color?), typeof(ColorPicker),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (picker, args) => ((ColorPicker)picker).Background = args.NewValue is Color color ? new SolidColorBrush(color) : null));

        public ColorPicker()
        {
            MinHeight = 20;
        }

        public Color? SelectedColor
        {
            get { return (Color?)GetValue(SelectedColorProperty); }
            set { SetValue(SelectedColorProperty, value); }
        }

        protected override void OnClick()
        {
            base.OnClick();
            var current = SelectedColor ?? Colors.Black;
            using (var dialog = new System.Windows.Forms.ColorDialog { Color = System.Drawing.Color.FromArgb(current.A, current.R, current.G, current.B), FullOpen = true })
            {
                if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                {
                    SelectedColor = Color.FromArgb(current.A, dialog.Color.R, dialog.Color.G, dialog.Color.B);
                }
            }
        }
    }

    /// <summary>
    /// A text box holding a whole number no less than Minimum; other text leaves Value null.
    /// </summary>
    public class IntegerUpDown : TextBox
    {
        public static readonly DependencyProperty ValueProperty = DependencyProperty.Register(
            nameof(Value), typeof(int?), typeof(IntegerUpDown),
            new FrameworkPropertyMetadata(null, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault,
                (box, args) => ((IntegerUpDown)box).ShowValue()));

        public static readonly DependencyProperty MinimumProperty = DependencyProperty.Register(
            nameof(Minimum), typeof(int), typeof(IntegerUpDown), new PropertyMetadata(int.MinValue));

        public int? Value
        {
            get { return (int?)GetValue(ValueProperty); }
            set { SetValue(ValueProperty, value); }
        }

        public int Minimum
        {
            get { return (int)GetValue(MinimumProperty); }
            set { SetValue(MinimumProperty, value); }
        }

        protected override void OnTextChanged(TextChangedEventArgs e)
        {
            base.OnTextChanged(e);
            Value = int.TryParse(Text, out var value) && value >= Minimum ? value : (int?)null;
        }

        void ShowValue()
        {
            if (Value.HasValue && Text != Value.ToString())
            {
                Text = Value.ToString();
            }
        }
    }
}
