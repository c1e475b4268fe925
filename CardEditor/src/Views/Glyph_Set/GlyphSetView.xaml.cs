/*
 * Wires a GlyphSetViewModel's two interactions to the UI whenever the DataContext changes. One
 * asks for a glyph id through a modal prompt prefilled with the selected glyph's id, and the other
 * warns about a duplicate id. The previous glyph set's handlers are disposed when another is set
 * or the context is cleared.
 */
using System.Reactive;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using Core.View_Models.Glyph_Set;
using ReactiveUI;

namespace CardEditor.Views.Glyph_Set
{
    /// <summary>
    /// The glyphs of a glyph set; ids are asked for with a small prompt.
    /// </summary>
    public partial class GlyphSetView : UserControl
    {
        private readonly SerialDisposable _handlers = new SerialDisposable();

        public GlyphSetView()
        {
            InitializeComponent();
            DataContextChanged += (sender, args) =>
            {
                var glyphSet = args.NewValue as GlyphSetViewModel;
                _handlers.Disposable = glyphSet == null ? null : new CompositeDisposable(
                    glyphSet.GetGlyphId.RegisterHandler(context => context.SetOutput(PromptForId(glyphSet.SelectedGlyph?.Id))),
                    glyphSet.DuplicateGlyphId.RegisterHandler(context =>
                    {
                        MessageBox.Show(Window.GetWindow(this), "Another glyph of the workspace has this id.", "Duplicate Glyph Id", MessageBoxButton.OK, MessageBoxImage.Warning);
                        context.SetOutput(Unit.Default);
                    }));
            };
        }

        /// <summary>
        /// Null when cancelled.
        /// </summary>
        private string PromptForId(string id)
        {
            // The box starts empty when no glyph is selected or the glyph has no id.
            var entry = new TextBox { Text = id ?? "", MinWidth = 220, Margin = new Thickness(8) };
            var ok = new Button { Content = "OK", IsDefault = true, Width = 75, Margin = new Thickness(8, 0, 8, 8), HorizontalAlignment = HorizontalAlignment.Right };
            var prompt = new Window
            {
                Title = "Glyph Id",
                Owner = Window.GetWindow(this),
                SizeToContent = SizeToContent.WidthAndHeight,
                ResizeMode = ResizeMode.NoResize,
                WindowStartupLocation = WindowStartupLocation.CenterOwner,
                Content = new StackPanel { Children = { entry, ok } }
            };
            // Setting DialogResult closes the modal window and makes ShowDialog return true.
            // Closing it any other way does not, so the prompt gives null.
            ok.Click += (sender, args) => prompt.DialogResult = true;
            // The box gets focus once loaded, and IsDefault lets Enter confirm.
            prompt.Loaded += (sender, args) => entry.Focus();
            // An entry of only spaces comes back as an empty string, not null.
            return prompt.ShowDialog() == true ? entry.Text.Trim() : null;
        }
    }
}
