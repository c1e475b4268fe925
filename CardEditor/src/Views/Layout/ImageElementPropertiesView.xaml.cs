using System;
using System.Windows.Controls;
using Core.Drawing;
using Core.View_Models.Layout;

namespace CardEditor.Views.Layout
{
    /// <summary>
    /// The properties of an image element: its image, stretch and alignments, besides its place
    /// and field binding.
    /// </summary>
    public partial class ImageElementPropertiesView : UserControl, IPropertiesView
    {
        public ImageElementPropertiesView(ImageElementViewModel viewModel)
        {
            InitializeComponent();
            DataContext = viewModel;
            Geometry.ViewModel = viewModel;
            HorizontalAlignmentBox.ItemsSource = Enum.GetValues(typeof(HorizontalAlignment));
            VerticalAlignmentBox.ItemsSource = Enum.GetValues(typeof(VerticalAlignment));
        }

        public void Dispose()
        {
            Geometry.Dispose();
        }
    }
}
