using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using Core.Drawing;
using Core.Util;
using Core.View_Models.Layout;
using ReactiveUI;

namespace CardEditor.Views.Layout
{
    /// <summary>
    /// The properties of a text element: its text markup, font, colour and alignments, besides
    /// its place and field binding.
    /// </summary>
    public partial class TextElementPropertiesView : UserControl, IPropertiesView
    {
        private readonly IDisposable _fontChanges;
        private bool _showing;

        public TextElementPropertiesView(TextElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Geometry.ViewModel = viewModel;
            HorizontalAlignmentBox.ItemsSource = Enum.GetValues(typeof(Core.Drawing.HorizontalAlignment));
            VerticalAlignmentBox.ItemsSource = Enum.GetValues(typeof(Core.Drawing.VerticalAlignment));
            FontName.ItemsSource = System.Windows.Media.Fonts.SystemFontFamilies.Select(family => family.Source).OrderBy(name => name);

            // The font boxes follow the element's font, undo and redo included.
            _fontChanges = viewModel.WhenAnyValue(vm => vm.Font).Subscribe(font =>
            {
                _showing = true;
                FontName.Text = font?.Name ?? "";
                FontSizeEntry.Text = font?.Size?.ToString() ?? "";
                FontBold.IsChecked = font?.Bold;
                FontItalics.IsChecked = font?.Italics;
                _showing = false;
            });
        }

        private TextElementViewModel ViewModel => (TextElementViewModel)DataContext;

        /// <summary>
        /// The font is replaced whole; a size that is not a positive number leaves it unset.
        /// </summary>
        private void FontChangedHandler(object sender, RoutedEventArgs args)
        {
            if (_showing)
            {
                return;
            }
            var size = FontSizeEntry.Text.GetFloat();
            var name = (FontName.SelectedItem as string) ?? FontName.Text;
            var font = new Font(string.IsNullOrWhiteSpace(name) ? null : name, size > 0 ? size : null)
            {
                Bold = FontBold.IsChecked,
                Italics = FontItalics.IsChecked
            };
            var current = ViewModel.Font;
            if (current == null || current.Name != font.Name || current.Size != font.Size || current.Bold != font.Bold || current.Italics != font.Italics)
            {
                ViewModel.Font = font;
            }
        }

        public void Dispose()
        {
            _fontChanges.Dispose();
            Geometry.Dispose();
        }
    }
}
