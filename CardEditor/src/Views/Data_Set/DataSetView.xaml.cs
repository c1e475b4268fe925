/*
 * Binds the view to a DataSetViewModel whenever the DataContext changes. It creates a card preview
 * that follows the set's front layout and selected card, and answers the view model's interactions
 * with dialogs and message boxes. The preview and all subscriptions sit in one disposable that is
 * replaced on each rebind, so the previous data set's handlers and preview are released. Errors
 * thrown by the listed commands appear as error message boxes.
 */
using System;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using CardEditor.Dialogs;
using Core.Documents;
using Core.View_Models.Card_Preview;
using Core.View_Models.Data_Set;
using ReactiveUI;

namespace CardEditor.Views.Data_Set
{
    /// <summary>
    /// The cards of a data set and the selected card's fields, with import, export and a preview
    /// of the selected card.
    /// </summary>
    public partial class DataSetView : UserControl
    {
        private readonly SerialDisposable _bindings = new SerialDisposable();

        public DataSetView()
        {
            InitializeComponent();
            // The new-field type picker lists every FieldType and starts on the first one.
            NewFieldType.ItemsSource = Enum.GetValues(typeof(FieldType));
            NewFieldType.SelectedIndex = 0;
            DataContextChanged += (sender, args) => Bind(args.NewValue as DataSetViewModel);
        }

        private Window Owner => Window.GetWindow(this);

        private void Bind(DataSetViewModel dataSet)
        {
            if (dataSet == null)
            {
                _bindings.Disposable = null;
                return;
            }
            // 96 ppi matches WPF's device-independent units, so one inch of card is drawn as 96
            // units.
            var preview = new CardPreviewViewModel(dataSet.Workspace) { Ppi = new Core.Drawing.Size(96, 96) };
            Preview.ViewModel = preview;
            _bindings.Disposable = new CompositeDisposable(
                preview,
                dataSet.WhenAnyValue(vm => vm.FrontLayout).Subscribe(layout => preview.LayoutViewModel = layout),
                dataSet.WhenAnyValue(vm => vm.SelectedCard).Subscribe(card => preview.CardDataViewModel = card),
                // The dialog runs outside the command's queue, so that its import errors show while it is open.
                dataSet.ImportData.RegisterHandler(context => Observable.Start(() =>
                {
                    // The import-error handler exists only while the dialog is open. Each error is
                    // answered with Unit once its box is closed.
                    using (context.Input.ImportError.RegisterHandler(error =>
                    {
                        MessageBox.Show(Owner, error.Input, "Import", MessageBoxButton.OK, MessageBoxImage.Warning);
                        error.SetOutput(Unit.Default);
                    }))
                    {
                        // The output is true only when the dialog closes with a true result.
                        // Cancelling or closing it gives false.
                        context.SetOutput(new ImportDataSetDialog { ViewModel = context.Input, Owner = Owner }.ShowDialog() == true);
                    }
                }, RxApp.MainThreadScheduler)),
                dataSet.GetOutputParams.RegisterHandler(context => context.SetOutput(
                    new OutputParamsDialog(dataSet.OutputParams) { RequiredOrientations = context.Input, Owner = Owner }.ShowDialog() == true)),
                dataSet.NoLayoutError.RegisterHandler(context => ShowMessage(context, Properties.Resources.NoLayoutError)),
                dataSet.LayoutSizeMismatch.RegisterHandler(context => ShowMessage(context, Properties.Resources.LayoutSizeMismatch)),
                new CompositeDisposable(new IHandleObservableErrors[] { dataSet.AddCard, dataSet.RemoveCard, dataSet.AddField, dataSet.RemoveField, dataSet.Import, dataSet.ExportCard, dataSet.ExportAll }
                    .Select(command => command.ThrownExceptions.Subscribe(ex => MessageBox.Show(Owner, ex.Message, "Data Set", MessageBoxButton.OK, MessageBoxImage.Error)))));
        }

        /// <summary>
        /// Answers a no-result interaction once the user has closed the warning.
        /// </summary>
        private void ShowMessage(IInteractionContext<Unit, Unit> context, string message)
        {
            MessageBox.Show(Owner, message, "Export", MessageBoxButton.OK, MessageBoxImage.Warning);
            context.SetOutput(Unit.Default);
        }

        private void AddFieldClickedHandler(object sender, RoutedEventArgs args)
        {
            var dataSet = DataContext as DataSetViewModel;
            // The name is trimmed, and the box is cleared only on success. The empty error handler
            // keeps a failed run from throwing here; the message box comes from the
            // ThrownExceptions subscription in Bind.
            dataSet?.AddField.Execute((NewFieldName.Text.Trim(), (FieldType)NewFieldType.SelectedItem)).Subscribe(_ => NewFieldName.Clear(), _ => { });
        }
    }
}
