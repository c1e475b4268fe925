using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using Core.View_Models;
using ReactiveUI;

namespace CardEditor.Dialogs
{
    /// <summary>
    /// Interaction logic for DocumentSelectDialog.xaml
    /// </summary>
    public partial class DocumentSelectDialog : Window
    {
        public BaseDocumentViewModel SelectedDocument { get; set; }

        public DocumentSelectDialog(IList<BaseDocumentViewModel> documents)
        {
            InitializeComponent();

            DocList.ItemsSource = documents;
            // Keeps OK enabled only while a document is selected, including when the selection is
            // cleared.
            this.WhenAnyValue(_ => _.DocList.SelectedItem).Subscribe(item =>
            {
                SelectedDocument = item as BaseDocumentViewModel;
                OkButton.IsEnabled = SelectedDocument != null;
            });
        }

        private void DocListDoubleClickedHandler(object sender, MouseButtonEventArgs e)
        {
            // Set again here because a double-click may close the dialog before the subscription
            // has reacted; with no row selected the dialog stays open, as OK stays disabled.
            SelectedDocument = DocList.SelectedItem as BaseDocumentViewModel;
            if (SelectedDocument != null)
                DialogResult = true;
        }

        private void OkButtonClickedHandler(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }
}
