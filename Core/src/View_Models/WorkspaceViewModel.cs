/*
 * Manages a workspace: a document on disk listing the relative paths of child documents, plus one
 * view model per listed path. The constructor either deserializes the workspace file or starts an
 * empty one, builds a view model for each listed path, keeps the Layouts list in step with
 * Documents, and then wires the commands. The commands add, open, close, remove, delete and save
 * documents, and they share the SelectedDocument and SelectedOpenDoc selections and the _workspace
 * path list. Per-document failures are collected into one FailedOperationException and thrown only
 * after every item has been tried.
 */
using Core.Documents;
using Core.Exceptions;
using Core.Util;
using Core.View_Models.Data_Set;
using Core.View_Models.Glyph_Set;
using Core.View_Models.Layout;
using Newtonsoft.Json;
using ReactiveUI;
using Splat;
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using System.Text;

namespace Core.View_Models
{
    /// <summary>
    /// The logical partner to the Workspace document.  Manages all workspace-level data
    /// </summary>
    public class WorkspaceViewModel : ReactiveObject, IWorkspaceViewModel
    {
        #region Fields

        /// <summary>
        /// Persisted workspace data; its Documents list holds the relative paths that are written
        /// back on save, so it must change whenever the Documents collection gains or loses an
        /// entry.
        /// </summary>
        private Workspace _workspace;
        /// <summary>
        /// Workspace file name, combined with RootPath to give FullPath for both loading and
        /// saving.
        /// </summary>
        private readonly string _fileName;

        private BaseDocumentViewModel _selectedDocument;
        private BaseDocumentViewModel _selectedOpenDoc;

        /// <summary>
        /// Covers only workspace-level changes such as adding or removing paths; per-document
        /// changes are tracked by each document's own IsDirty.
        /// </summary>
        private bool _isDirty;

        #endregion Fields

        #region Observable Collections

        public ReactiveList<CardDataViewModel> CardDatas { get; } = new ReactiveList<CardDataViewModel>();
        public ReactiveList<IGlyphViewModel> Glyphs { get; } = new ReactiveList<IGlyphViewModel>();
        /// <summary>
        /// Derived from Documents: filled with every LayoutViewModel at load, then kept in step by
        /// the Documents.Changed subscription, so it should not be edited directly.
        /// </summary>
        public ReactiveList<LayoutViewModel> Layouts { get; } = new ReactiveList<LayoutViewModel>();
        public ReactiveList<BaseDocumentViewModel> Documents { get; } = new ReactiveList<BaseDocumentViewModel>();
        /// <summary>
        /// Documents currently open for editing, a subset of Documents; DoOpen adds entries without
        /// duplicates, and DoClose or DoRemove takes them out.
        /// </summary>
        public ReactiveList<BaseDocumentViewModel> OpenDocs { get; } = new ReactiveList<BaseDocumentViewModel>();

        #endregion Observable Collections

        #region Data Properties

        /// <summary>
        /// The root directory path of this workspace
        /// </summary>
        public string RootPath { get; }

        /// <summary>
        /// Full path to the workspace document
        /// </summary>
        public string FullPath => File.GetFullPath(this.RootPath, _fileName);

        /// <summary>
        /// Flags if we're in the initialization phase
        /// </summary>
        public bool IsInitializing { get; } = true;

        /// <summary>
        /// Flags if this workspace has unsaved changes
        /// </summary>
        public bool IsDirty
        {
            get
            {
                // Computed on every read: true if the workspace itself changed or any loaded
                // document has unsaved edits, so saving is needed even when only one child
                // document changed.
                return _isDirty || this.Documents.Any((doc) => { return doc.IsDirty; });
            }
        }

        /// <summary>
        /// Flags whether or not this is a new document the user is creating
        /// </summary>
        public bool IsNew { get; set; }

        /// <summary>
        /// Currently selected document for any single-document operations
        /// </summary>
        public BaseDocumentViewModel SelectedDocument
        {
            get { return _selectedDocument; }
            set
            {
                // Null is allowed to clear the selection; any other value must already be in
                // Documents, which is why callers add a view model before selecting it.
                if ((value != null) && !this.Documents.Contains(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Document not in list");
                }
                this.RaiseAndSetIfChanged(ref _selectedDocument, value);
            }
        }

        /// <summary>
        /// Currently selected open document
        /// </summary>
        public BaseDocumentViewModel SelectedOpenDoc
        {
            get { return _selectedOpenDoc; }
            set
            {
                // Same rule as SelectedDocument, checked against OpenDocs, so DoOpen must add to
                // OpenDocs before it sets this property.
                if ((value != null) && !this.OpenDocs.Contains(value))
                {
                    throw new ArgumentOutOfRangeException(nameof(value), "Document not in list");
                }
                this.RaiseAndSetIfChanged(ref _selectedOpenDoc, value);
            }
        }

        #endregion Data Properties

        #region Interactions

        /// <summary>
        /// Asked only when the selected document is dirty; a false answer filters out the removal
        /// in RemoveSelectedDocument, so nothing changes.
        /// </summary>
        public Interaction<Unit, bool> ConfirmRemoveDirtyDoc { get; } = new Interaction<Unit, bool>();

        #endregion Interactions

        #region Commands

        /// <summary>
        /// Save the workspace and all dirty documents.
        /// </summary>
        public ReactiveCommand<Unit, Unit> Save { get; protected set; }

        /// <summary>
        /// Create a new document and add it to the workspace
        /// </summary>
        public ReactiveCommand<Type, Unit> CreateAddDocuments { get; protected set; }

        /// <summary>
        /// Remove currently selected document from the workspace.
        /// Note: does NOT delete the file
        /// </summary>
        public ReactiveCommand<Unit, Unit> RemoveSelectedDocument { get; protected set; }

        /// <summary>
        /// Open the currently selected document for editing
        /// </summary>
        public ReactiveCommand<Unit, Unit> OpenSelectedDocument { get; protected set; }

        /// <summary>
        /// Close the currently selected document and remove the editing window
        /// </summary>
        public ReactiveCommand<Unit, Unit> CloseSelectedDocument { get; protected set; }

        /// <summary>
        /// Delete the currently selected document.
        /// Note: deletes the file
        /// </summary>
        public ReactiveCommand<Unit, Unit> DeleteSelectedDocument { get; protected set; }

        #endregion Commands

        #region Init Events

        /// <summary>
        /// On completion of initialization, some child document may still have failed.
        /// This flags checking if children are effected.
        /// </summary>
        public EventHandler Initialized;

        #endregion Init Events

        /// <summary>
        /// Default Constructor
        /// </summary>
        /// <param name="rootPath">Path to the directory for this workspace</param>
        /// <param name="fileName">Name of the workspace document</param>
        /// <param name="loadFile">Flags if we should load the workspace from disk, or create a new instance</param>
        /// <exception cref="FailedOperationException">Thrown after completion if any document fails to load correctly</exception>
        public WorkspaceViewModel(string rootPath, string fileName, bool loadFile)
        {
            this.RootPath = rootPath;
            _fileName = fileName;

            if (loadFile)
            {
                // A failure here is rethrown by LoadDocument as a FailedOperationException, so the
                // constructor stops before any document view models are built.
                this.LoadDocument(File.GetFullPath(rootPath, fileName));
            }
            else
            {
                _workspace = new Workspace();
                _isDirty = true;
                this.IsNew = true;
            }

            // Collects per-document load failures from InitializeData so that one bad document
            // does not stop the others from loading.
            var loadFailed = new FailedOperationException();

            // Data
            this.InitializeData(loadFailed);

            // Commands
            this.CreateCommands();

            // Initialized
            this.IsInitializing = false;
            this.Initialized?.Invoke(this, EventArgs.Empty);

            // Check for failures
            if (loadFailed.FailedDocs.Any())
            {
                // Thrown only after data and commands are fully set up, so the exception lists
                // every document that failed, not just the first.
                throw loadFailed;
            }
            this.Log().Info("Loaded workspace {0}", fileName);
        }

        #region Initialization functions

        private void InitializeData(FailedOperationException loadFailed)
        {
            // Bulk adds run with notifications suppressed; the Changed subscription is made only
            // after this block, so Layouts is filled explicitly below instead.
            using (this.Documents.SuppressChangeNotifications())
            {
                foreach (var doc in _workspace.Documents)
                {
                    BaseDocumentViewModel vm;
                    try
                    {
                        // An unknown extension or a load error in the document constructor lands
                        // here; the path is recorded and skipped, and the rest still load.
                        vm = this.CreateViewModelForDoc(doc);
                    }
                    catch (Exception ex)
                    {
                        loadFailed.FailedDocs.Add(new FailedOperationException.FailedDocument()
                        {
                            Path = doc,
                            Reason = ex
                        });
                        continue;
                    }
                    this.Documents.Add(vm);
                }

                // Add recognized components from documents, such as layouts and maps
                this.Layouts.AddRange(this.Documents.OfType<LayoutViewModel>());
            }

            // Update layout list with any document changes
            this.Documents.Changed.Subscribe((args) =>
            {
                // Mirrors each Documents change into Layouts so that only LayoutViewModel entries
                // appear there. For example, adding a data set and a layout together adds just the
                // layout.
                switch (args.Action)
                {
                    case NotifyCollectionChangedAction.Add:
                        this.Layouts.AddRange(args.NewItems.OfType<LayoutViewModel>());
                        break;
                    case NotifyCollectionChangedAction.Remove:
                        this.Layouts.RemoveAll(args.OldItems.OfType<LayoutViewModel>());
                        break;
                    case NotifyCollectionChangedAction.Replace:
                        // A replace is handled as adding the new layouts, then removing the old
                        // ones.
                        this.Layouts.AddRange(args.NewItems.OfType<LayoutViewModel>());
                        this.Layouts.RemoveAll(args.OldItems.OfType<LayoutViewModel>());
                        break;

                    // Reset will only ever result from CLEAR so we can just remove all
                    case NotifyCollectionChangedAction.Reset:
                        // A reset rebuilds Layouts from the current Documents rather than trying
                        // to work out which entries changed.
                        this.Layouts.Clear();
                        this.Layouts.AddRange(this.Documents.OfType<LayoutViewModel>());
                        break;
                    default:
                        break;
                }
            });
        }

        private void CreateCommands()
        {
            // Save ----------------------------------------------------------------------------
            this.Save = ReactiveCommand.Create(() =>
            {
                // Any FailedOperationException from DoSave surfaces through the command's
                // ThrownExceptions.
                this.DoSave();
            });


            // Create / Add Files --------------------------------------------------------------
            this.CreateAddDocuments = ReactiveCommand.Create((Type docType) => DoCreateAdd(docType),
            this.WhenAnyValue((vm) => vm.Documents)
                .Select((list) => { return list != null; })
            );


            // Remove single file --------------------------------------------------------------
            // The removal runs inside the command's observable, so its failure reaches ThrownExceptions.
            this.RemoveSelectedDocument = ReactiveCommand.CreateFromObservable(() =>
                // Need to confirm a dirty document
                (this.SelectedDocument.IsDirty ? this.ConfirmRemoveDirtyDoc.Handle(new Unit()) : Observable.Return(true))
                    .Where((confirmed) => confirmed)
                    .Select((confirmed) =>
                    {
                        // Runs only after confirmation, or at once when the document is clean,
                        // since Observable.Return(true) passes the Where filter.
                        this.DoRemove();
                        return Unit.Default;
                    }),
            this.WhenAnyValue((vm) => vm.Documents, (vm) => vm.SelectedDocument)
                .Select((tuple) => { return (tuple.Item1 != null) && (tuple.Item2 != null); })
            );


            // Open ----------------------------------------------------------------------------
            this.OpenSelectedDocument = ReactiveCommand.Create(() => { this.DoOpen(); },
                this.WhenAnyValue((vm) => vm.SelectedDocument)
                    .Select((doc) => { return (doc != null) && doc.CanOpen; })
            );


            // Close ----------------------------------------------------------------------------
            this.CloseSelectedDocument = ReactiveCommand.Create(() => { this.DoClose(); },
                this.WhenAnyValue((vm) => vm.SelectedOpenDoc)
                    .Select((doc) => { return (doc != null); })
            );


            // Delete single file --------------------------------------------------------------
            this.DeleteSelectedDocument = ReactiveCommand.Create(() => { this.DoDelete(); },
                this.WhenAnyValue((vm) => vm.Documents, (vm) => vm.SelectedDocument)
                    .Select((tuple) => { return (tuple.Item1 != null) && (tuple.Item2 != null); })
            );
        }

        #endregion Initialization functions

        #region Command Handlers

        private void DoSave()
        {
            // Gathers failures from the workspace file and from each document, so one failed save
            // does not stop the others.
            var exception = new FailedOperationException();

            // Workspace
            try
            {
                // IsDirty also counts dirty child documents, so the workspace file is rewritten
                // whenever any document is dirty.
                if (this.IsDirty)
                {
                    this.SaveDocument();
                }
                // Skipped if SaveDocument throws, so the workspace stays dirty and new after a
                // failed save.
                _isDirty = false;
                this.IsNew = false;
            }
            catch (Exception ex)
            {
                exception.FailedDocs.Add(new FailedOperationException.FailedDocument()
                {
                    Path = _fileName,
                    Reason = ex
                });
            }

            // Sub-Documents
            this.Documents.Where((doc) => { return doc.IsDirty; })
                        .ForEach((doc) =>
                        {
                            // Each dirty document is saved even when the workspace file failed;
                            // Save clears that document's IsDirty only on success.
                            try
                            {
                                doc.Save();
                            }
                            catch (Exception ex)
                            {
                                exception.FailedDocs.Add(new FailedOperationException.FailedDocument()
                                {
                                    Path = doc.RelativePath,
                                    Reason = ex
                                });
                            }
                        });

            if (exception.FailedDocs.Any())
            {
                // Thrown after every document has been tried, listing all the paths that failed.
                throw exception;
            }
        }

        private void DoCreateAdd(Type docType)
        {
            var fileSys = Locator.Current.GetService<IFileSystem>();

            // Prompt and get list of results (could be more than one with ctrl+select)
            var results = fileSys.GetDocumentPaths(docType, this.RootPath, FileSystem.Operation.CreateOrOpen, true);
            // Null or empty results mean the dialog was cancelled, so nothing changes.
            if ((results == null) || (results.Count == 0))
            {
                // Cancelled by user
                return;
            }

            var failed = new FailedOperationException();
            foreach (var path in results)
            {
                // Ensure relative path and doesn't already exist
                var relPath = File.GetRelativePath(path, this.RootPath);
                // Exact string comparison of relative paths; a path already in the workspace is
                // skipped quietly instead of being reported.
                if (this.Documents.Any((doc) => doc.RelativePath.Equals(relPath)))
                {
                    // Already exists
                    continue;
                }

                // New file?
                if (!fileSys.Exists(path))
                {
                    // Create new Document
                    var docVM = this.CreateViewModelForDoc(relPath);
                    this.Documents.Add(docVM);
                    // Records the path in the persisted list so the next workspace save includes
                    // it; _isDirty below marks that change.
                    _workspace.Documents.Add(docVM.RelativePath);
                    // Must follow the Documents.Add above, because the SelectedDocument setter
                    // rejects view models that are not in Documents.
                    this.SelectedDocument = docVM;
                    // We made it without an exception, set this guy dirty
                    docVM.IsDirty = true;
                    _isDirty = true;
                    // Open it
                    this.DoOpen();
                    this.Log().Info("Created document {0}", docVM.RelativePath);
                }
                else
                {
                    BaseDocumentViewModel docVM;
                    try
                    {
                        docVM = this.CreateViewModelForDoc(relPath);
                        // Set only after a successful load; the add below changes the persisted
                        // path list.
                        _isDirty = true;
                    }
                    catch (Exception ex)
                    {
                        // The full path from the dialog is recorded rather than the relative one,
                        // and the loop goes on to the next selection.
                        failed.FailedDocs.Add(new FailedOperationException.FailedDocument()
                        {
                            Path = path,
                            Reason = ex
                        });
                        continue;
                    }
                    this.Documents.Add(docVM);
                    _workspace.Documents.Add(docVM.RelativePath);
                    this.SelectedDocument = docVM;
                    this.DoOpen();
                    this.Log().Info("Added document {0}", docVM.RelativePath);
                }
            }

            if (failed.FailedDocs.Any())
            {
                // Thrown after all selections are processed, so documents that loaded stay added
                // and open.
                throw failed;
            }
        }

        private void DoRemove()
        {
            // Captured first because SelectedDocument is cleared partway through and the catch
            // block still needs the path.
            var path = this.SelectedDocument.RelativePath;
            try
            {
                // Clean up doc data
                this.SelectedDocument.Dispose();

                // Then remove it.
                // DO NOT delete it off disk.
                _workspace.Documents.Remove(this.SelectedDocument.RelativePath);

                // if the doc is open, close it
                if (this.OpenDocs.Contains(this.SelectedDocument))
                {
                    // Removing from OpenDocs is what closes the editing window for this document.
                    this.OpenDocs.Remove(this.SelectedDocument);
                }

                // Finally, remove it from the list
                this.Documents.Remove(this.SelectedDocument);
                // Cleared last because the earlier steps all read SelectedDocument; setting null
                // passes the setter's membership check.
                this.SelectedDocument = null;
                // The persisted path list has changed, so the workspace needs saving even though
                // no file was deleted.
                _isDirty = true;

                this.Log().Info("Removed document {0}", path);
            }
            catch (Exception ex)
            {
                var failed = new FailedOperationException();
                failed.FailedDocs.Add(new FailedOperationException.FailedDocument()
                {
                    Path = path,
                    Reason = ex
                });
                // Any failure is wrapped with the document's path so callers get the same
                // exception type as other operations.
                throw failed;
            }
        }

        private void DoOpen()
        {
            // Opening an already-open document only reselects it instead of adding a second entry.
            if (!this.OpenDocs.Contains(this.SelectedDocument))
            {
                this.OpenDocs.Add(this.SelectedDocument);
            }
            // Must come after the add, because the SelectedOpenDoc setter throws for documents not
            // in OpenDocs.
            this.SelectedOpenDoc = this.SelectedDocument;
        }

        private void DoClose()
        {
            BaseDocumentViewModel selected = this.SelectedOpenDoc;
            // The selection is cleared before removal, so it never points at a document that is no
            // longer in OpenDocs.
            this.SelectedOpenDoc = null;
            this.OpenDocs.Remove(selected);
        }

        private void DoDelete()
        {
            var path = this.SelectedDocument.RelativePath;
            try
            {
                // Kept in a local because DoRemove sets SelectedDocument to null before the file
                // is deleted.
                BaseDocumentViewModel selected = this.SelectedDocument;

                // Remove it from our list first
                this.DoRemove();

                // Now delete it off the disk
                Locator.Current.GetService<IFileSystem>()
                        .DeleteLocalFile(File.GetFullPath(this.RootPath, selected.RelativePath));
            }
            catch (Exception ex)
            {
                var failed = new FailedOperationException();
                failed.FailedDocs.Add(new FailedOperationException.FailedDocument()
                {
                    Path = path,
                    Reason = ex
                });
                throw failed;
            }
        }

        #endregion Command Handlers

        #region Private functions

        private BaseDocumentViewModel CreateViewModelForDoc(string relativePath)
        {
            // The document type comes from the file path, so the extension alone decides which
            // view model class is built.
            var type = File.GetDocumentTypeFromFilePath(relativePath);
            if (type == typeof(DataSet))
            {
                return new DataSetViewModel(this, relativePath);
            }
            else if (type == typeof(GlyphSet))
            {
                return new GlyphSetViewModel(this, relativePath);
            }
            else if (type == typeof(Core.Documents.Layout))
            {
                return new LayoutViewModel(this, relativePath);
            }
            else
            {
                // Callers in InitializeData and the existing-file branch of DoCreateAdd catch this
                // and record the path as failed.
                throw new InvalidOperationException("Unknown document type");
            }
        }

        private void LoadDocument(string fullPath)
        {
            try
            {
                string input;
                // Reads the whole file through the registered IFileSystem service and disposes the
                // stream before deserializing.
                using (var reader = new System.IO.StreamReader(Locator.Current.GetService<IFileSystem>().ReadLocalFile(fullPath)))
                {
                    input = reader.ReadToEnd();
                }
                // Uses the same settings as the document loader: Auto type names, with
                // DocumentSerializationBinder deciding how embedded type names map to types.
                _workspace = (Workspace)JsonConvert.DeserializeObject(input, typeof(Workspace), new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new DocumentSerializationBinder()
                });
            }
            catch (Exception ex)
            {
                // Wrapped with the workspace file name so the constructor's caller sees which file
                // could not be read.
                var failed = new FailedOperationException();
                failed.FailedDocs.Add(new FailedOperationException.FailedDocument()
                {
                    Path = _fileName,
                    Reason = ex
                });
                throw failed;
            }
        }

        private void SaveDocument()
        {
            var fullPath = this.FullPath;
            var fileSys = Locator.Current.GetService<IFileSystem>();
            // The second argument is true when the file does not exist yet, matching how
            // BaseDocumentViewModel passes true for new documents.
            using (var output = fileSys.WriteLocalFile(fullPath, !fileSys.Exists(fullPath)))
            {
                // Auto type names add type information only where a value's runtime type differs
                // from its declared type, which lets LoadDocument rebuild derived types.
                var json = JsonConvert.SerializeObject(_workspace, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto
                });
                byte[] bytes = new UTF8Encoding(true).GetBytes(json);
                // The stream is flushed inside the using block; any write error propagates to
                // DoSave, which records it against the workspace file name.
                output.Write(bytes, 0, bytes.Length);
                output.Flush();
            }
        }

        #endregion Private functions
    }
}
