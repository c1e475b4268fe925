using System;
using System.Globalization;
using System.Windows.Data;
using Splat;

namespace CardEditor.Util
{
    /// <summary>
    /// Shows a bitmap of the view models in WPF.
    /// </summary>
    public class BitmapConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) => (value as IBitmap)?.ToNative();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) => throw new NotSupportedException();
    }

    /// <summary>
    /// Between the view models' colours and WPF's; a missing colour stays missing.
    /// </summary>
    public class ColorConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as Core.Drawing.Color?)?.ToMediaColor();

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) =>
            (value as System.Windows.Media.Color?)?.ToCoreColor();
    }
}
