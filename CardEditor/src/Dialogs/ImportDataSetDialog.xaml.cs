/*
 * Presents a data-set import dialog whose controls are bound through ReactiveUI to a
 * DataSetImporterViewModel held in a dependency property. The constructor wires the column lists,
 * selections, file path, options and file-picker command. The Import button stays disabled until
 * the view model reports CanImport. Clicking it sets DialogResult to true.
 */
using System.Windows;

using Core.View_Models.Data_Set;

using ReactiveUI;

namespace CardEditor.Dialogs
{
    public partial class ImportDataSetDialog : Window, IViewFor<DataSetImporterViewModel>, IActivatableView
    {
        public ImportDataSetDialog()
        {
            InitializeComponent();

            // DataContext follows ViewModel, so XAML bindings see the same object that is assigned
            // later.
            this.WhenAnyValue(_ => _.ViewModel).BindTo(this, _ => _.DataContext);

            this.OneWayBind(ViewModel, vm => vm.Headers,
                v => v.ImportedFields.ItemsSource);

            this.OneWayBind(ViewModel, vm => vm.ViableIdColumns,
                v => v.IdColumn.ItemsSource);

            this.OneWayBind(ViewModel, vm => vm.Subsections,
                v => v.Subsections.ItemsSource);

            this.Bind(ViewModel, vm => vm.IdColumn, v => v.IdColumn.SelectedValue);
            this.Bind(ViewModel, vm => vm.Subsection, v => v.Subsections.SelectedValue);
            this.Bind(ViewModel, vm => vm.FilePath, v => v.ImportFile.Text);
            this.Bind(ViewModel, vm => vm.UseFirstRowHeaders, v => v.UseFirstRowHeaders.IsChecked);
            this.Bind(ViewModel, vm => vm.OverwriteExistingData, v => v.OverwriteExistingData.IsChecked);

            this.Bind(ViewModel, vm => vm.CanImport, v => v.Import.IsEnabled);

            this.BindCommand(ViewModel, vm => vm.SelectFile, v => v.SelectFile);
        }

        public static readonly DependencyProperty ViewModelProperty = DependencyProperty.Register("ViewModel", typeof(DataSetImporterViewModel), typeof(ImportDataSetDialog));

        /// <summary>
        /// The untyped interface setter casts, so passing any other type throws
        /// InvalidCastException.
        /// </summary>
        object IViewFor.ViewModel
        {
            get { return ViewModel; }
            set { ViewModel = (DataSetImporterViewModel)value; }
        }

        public DataSetImporterViewModel ViewModel
        {
            get { return (DataSetImporterViewModel)GetValue(ViewModelProperty); }
            set { SetValue(ViewModelProperty, value); }
        }

        private void ImportClickedHandler(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult closes a window opened with ShowDialog and returns true to the
            // caller.
            DialogResult = true;
        }
    }
}
