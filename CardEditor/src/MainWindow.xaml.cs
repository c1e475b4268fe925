/*
 * Hosts one workspace at a time. The menu handlers ask the registered file system service for a
 * workspace path, and LoadWorkspace builds a WorkspaceViewModel from it. On success, LoadWorkspace
 * swaps that view model in as both _workspace and DataContext, routes its confirmation prompt and
 * command errors to message boxes, and records the path in the saved history. The Recent menu is
 * rebuilt from that history, and each entry calls LoadWorkspace again.
 */
#region Using Directives

using System;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using CardEditor.Dialogs;
using CardEditor.Properties;

using Core.Documents;
using Core.Exceptions;
using Core.Util;
using Core.View_Models;

using ReactiveUI;
using Splat;

#endregion

namespace CardEditor
{
    /// <summary>
    /// The workspace: its documents grouped by type, and the open ones as tabs.
    /// </summary>
    public partial class MainWindow : Window
    {
        /// <summary>
        /// Null until the first successful load, which is why later handlers reach it through
        /// null-conditional access.
        /// </summary>
        private WorkspaceViewModel _workspace;

        public MainWindow()
        {
            InitializeComponent();
            UpdateRecentMenu();
        }

        private static IFileSystem FileSystem => Locator.Current.GetService<IFileSystem>();

        private static string StartDirectory => Environment.GetFolderPath(Environment.SpecialFolder.MyDocuments);

        private void NewWorkspaceClickedHandler(object sender, RoutedEventArgs args)
        {
            var paths = FileSystem.GetDocumentPaths<Workspace>(StartDirectory, Core.Util.FileSystem.Operation.New, false);
            // Only the first returned path is used. A new workspace is built without reading a
            // file and then saved through its Save command.
            if (paths?.Count > 0 && LoadWorkspace(paths[0], false))
            {
                // The empty error callback keeps a failed save from throwing here; the
                // ThrownExceptions subscription made in LoadWorkspace shows the error instead.
                _workspace.Save.Execute().Subscribe(_ => { }, _ => { });
            }
        }

        private void OpenWorkspaceClickedHandler(object sender, RoutedEventArgs args)
        {
            var paths = FileSystem.GetDocumentPaths<Workspace>(StartDirectory, Core.Util.FileSystem.Operation.Open, false);
            if (paths?.Count > 0)
            {
                LoadWorkspace(paths[0], true);
            }
        }

        private bool LoadWorkspace(string path, bool loadFile)
        {
            WorkspaceViewModel workspace;
            // The new view model is built before the current one is touched, so a failure leaves
            // the open workspace and its documents as they were.
            try
            {
                workspace = new WorkspaceViewModel(Path.GetDirectoryName(path), Path.GetFileName(path), loadFile);
            }
            catch (Exception ex)
            {
                ShowError(ex);
                return false;
            }

            // The old workspace's documents are disposed only after the replacement exists; ToList
            // copies the collection before disposal begins.
            _workspace?.Documents.ToList().ForEach(document => document.Dispose());
            _workspace = workspace;
            // The interaction answers true only when the user clicks Yes, and the message names
            // the currently selected document.
            workspace.ConfirmRemoveDirtyDoc.RegisterHandler(context => context.SetOutput(
                MessageBox.Show(this, $"{workspace.SelectedDocument.DisplayName} has unsaved changes. Remove it anyway?", "Remove Document", MessageBoxButton.YesNo, MessageBoxImage.Warning) == MessageBoxResult.Yes));
            foreach (var command in new IHandleObservableErrors[] { workspace.Save, workspace.CreateAddDocuments, workspace.RemoveSelectedDocument, workspace.OpenSelectedDocument, workspace.CloseSelectedDocument, workspace.DeleteSelectedDocument })
            {
                command.ThrownExceptions.Subscribe(ShowError);
            }
            DataContext = workspace;
            Title = $"Card Editor - {workspace.FullPath}";

            // On first use the history setting is null, so a new WorkspaceHistory is created,
            // given the path and saved to the settings.
            var history = History.Default.RecentDocuments ?? new WorkspaceHistory();
            history.Add(path);
            History.Default.RecentDocuments = history;
            History.Default.Save();
            UpdateRecentMenu();
            return true;
        }

        private void UpdateRecentMenu()
        {
            RecentMenu.Items.Clear();
            foreach (var path in History.Default.RecentDocuments?.Paths ?? Enumerable.Empty<string>())
            {
                // A string header is access-key text, where an underscore marks the key.
                var item = new MenuItem { Header = path.Replace("_", "__") };
                // Each item captures its own path and opens the existing file.
                item.Click += (sender, args) => LoadWorkspace(path, true);
                RecentMenu.Items.Add(item);
            }
            // With no history the menu is disabled rather than shown empty.
            RecentMenu.IsEnabled = RecentMenu.Items.Count > 0;
        }

        /// <summary>
        /// A failed operation lists each document that failed and why.
        /// </summary>
        private void ShowError(Exception ex)
        {
            // For example, two failed documents give two lines of the form "path: reason"; any
            // other exception shows only its Message.
            var message = ex is FailedOperationException failed
                ? string.Join(Environment.NewLine, failed.FailedDocs.Select(doc => $"{doc.Path}: {doc.Reason?.Message}"))
                : ex.Message;
            MessageBox.Show(this, message, "Operation Failed", MessageBoxButton.OK, MessageBoxImage.Error);
        }

        /// <summary>
        /// Opens the selected document, as the Open command does, only when it can be opened.
        /// </summary>
        private void DocListDoubleClickedHandler(object sender, System.Windows.Input.MouseButtonEventArgs args)
        {
            // When no workspace is loaded, open is null and the comparison with true skips
            // execution.
            var open = (System.Windows.Input.ICommand)_workspace?.OpenSelectedDocument;
            if (open?.CanExecute(null) == true)
            {
                open.Execute(null);
            }
        }

        private void SettingsClickedHandler(object sender, RoutedEventArgs args)
        {
            new SettingsWindow { Owner = this }.ShowDialog();
        }

        private void LogsClickedHandler(object sender, RoutedEventArgs args)
        {
            new ShowLogsDialog { Owner = this }.ShowDialog();
        }

        private void HelpClickedHandler(object sender, RoutedEventArgs args)
        {
            MessageBox.Show(this, Properties.Resources.Version + Environment.NewLine + Environment.NewLine + Properties.Resources.Basic_Help, "Help");
        }

        private void ExitClickedHandler(object sender, RoutedEventArgs args)
        {
            Close();
        }
    }
}
