using Core.Documents;
using Core.Util;
using Newtonsoft.Json;
using ReactiveUI;
using Splat;
using System;
using System.IO;
using System.Reflection;
using System.Text;

namespace Core.View_Models
{
    /// <summary>
    /// Base ViewModel for all concrete documents
    /// </summary>
    public abstract class BaseDocumentViewModel : ReactiveObject, IDisposable
    {
        /// <summary>
        /// Current availability status of this document
        /// </summary>
        public enum Status
        {
            Unknown,
            Available,
            Unavailable,
            ReadOnly,
            New,
            Dirty,
        }

        private bool _isDirty;
        protected bool _isDisposed;

        #region Data Properties

        /// <summary>
        /// The workspace this document belongs to
        /// </summary>
        public WorkspaceViewModel Workspace { get; }

        /// <summary>
        /// Path to this document, relative to workspace
        /// </summary>
        public string RelativePath { get; }

        /// <summary>
        /// IDocument Type that backs this ViewModel
        /// </summary>
        public abstract Type DocType { get; }

        /// <summary>
        /// Human-readable name of this document
        /// </summary>
        public string DisplayName { get; }

        /// <summary>
        /// Name of the group this document belongs to in the document list
        /// </summary>
        public string DocGroupName => DocType.GetTypeInfo().GetCustomAttribute<DocumentAttribute>().GroupingHeader;

        /// <summary>
        /// Document data
        /// </summary>
        public IDocument Document { get; protected set; }

        /// <summary>
        /// Current load/readability status of this document
        /// </summary>
        public Status CurrentStatus { get; protected set; }

        /// <summary>
        /// Flags if this document is available to be opened for editing
        /// </summary>
        public bool CanOpen => CurrentStatus != Status.Unknown && CurrentStatus != Status.Unavailable;

        /// <summary>
        /// Flags if this document has unsaved changes
        /// </summary>
        public bool IsDirty
        {
            get { return _isDirty; }
            set { this.RaiseAndSetIfChanged(ref _isDirty, value); }
        }
        #endregion Data Properties

        /// <summary>
        /// Default constructor
        /// </summary>
        /// <param name="workspace">Workspace this instance is part of</param>
        /// <param name="relativePath">Path to this document, relative to workspace</param>
        /// <param name="docType">Type of document to create and backing data type for this ViewModel</param>
        /// <exception cref="ArgumentOutOfRangeException">Thrown when either workspace is null or relativePath is null or empty</exception>
        protected BaseDocumentViewModel(WorkspaceViewModel workspace, string relativePath, Type docType)
        {
            if (workspace == null)
            {
                throw new ArgumentOutOfRangeException(nameof(workspace), "Workspace must be defined");
            }
            if (string.IsNullOrEmpty(relativePath))
            {
                throw new ArgumentOutOfRangeException(nameof(relativePath), "Relative path must be defined");
            }

            Workspace = workspace;
            RelativePath = relativePath;
            // Display name is the file name without folder or extension, e.g. "cards/deck.json"
            // gives "deck".
            DisplayName = Path.GetFileNameWithoutExtension(relativePath);

            string fullPath = Core.Util.File.GetFullPath(workspace.RootPath, relativePath);
            var fileSys = Locator.Current.GetService<IFileSystem>();
            // A missing file, or no registered IFileSystem, leads to a fresh in-memory document
            // rather than a load.
            if ((fileSys != null) && fileSys.Exists(fullPath))
            {
                try
                {
                    this.Load(docType, fullPath);
                    // Only reached after a successful load; ReadOnly still counts as openable
                    // through CanOpen.
                    CurrentStatus = fileSys.IsReadOnly(fullPath) ? Status.ReadOnly : Status.Available;
                    this.Log().Info("Loaded document {0}", relativePath);
                }
                catch (Exception)
                {
                    this.Log().Error("Failed to load document {0}", relativePath);
                    CurrentStatus = Status.Unavailable;
                    // Rethrown so the workspace can record this path as a failed document; the
                    // constructor does not complete.
                    throw;
                }
            }
            else
            {
                // The type needs a parameterless constructor; "as" yields null when the created
                // object is not an IDocument, which the check below turns into an exception.
                Document = Activator.CreateInstance(docType) as IDocument;
                if (Document == null)
                {
                    throw new InvalidCastException("Failed to create Document instance");
                }

                CurrentStatus = Status.New;
                // A new document starts dirty so the first save writes it to disk.
                this.IsDirty = true;
                this.Log().Info("Created document {0}", relativePath);
            }
        }

        ~BaseDocumentViewModel()
        {
            // Subclasses receive true from the finalizer and false from Dispose.
            this.DoDispose(true);
        }

        /// <summary>
        /// Save this document to disk.
        /// If it doesn't exist at the specified path, it will be created.
        /// </summary>
        public void Save()
        {
            try
            {
                string fullPath = Core.Util.File.GetFullPath(this.Workspace.RootPath, this.RelativePath);
                using (var output = Locator.Current.GetService<IFileSystem>()
                                    .WriteLocalFile(fullPath, (this.CurrentStatus == Status.New)))
                {
                    // Auto writes type names only where the runtime type differs from the declared
                    // one; Load reads with the same setting plus DocumentSerializationBinder.
                    var json = JsonConvert.SerializeObject(this.Document, new JsonSerializerSettings()
                    {
                        TypeNameHandling = TypeNameHandling.Auto
                    });
                    byte[] bytes = new UTF8Encoding(true).GetBytes(json);
                    output.Write(bytes, 0, bytes.Length);
                    output.Flush();
                }
            }
            catch (Exception ex)
            {
                this.Log().Error("Exception hit while saving {0}:\n{1}", this.RelativePath, ex);
                throw;
            }
            // Reached only after a successful write, so a failed save leaves the status and dirty
            // flag unchanged.
            this.CurrentStatus = Status.Available;
            this.IsDirty = false;
        }

        /// <summary>
        /// Cleanup operations for document
        /// </summary>
        public void Dispose()
        {
            this.DoDispose(false);
        }
        protected abstract void DoDispose(bool finalize);

        private void Load(Type docType, string fullPath)
        {
            try
            {
                string input;
                using (var reader = new StreamReader(Locator.Current.GetService<IFileSystem>().ReadLocalFile(fullPath)))
                {
                    input = reader.ReadToEnd();
                }
                // The result is cast to IDocument; a docType that does not implement it throws
                // here and is logged and rethrown like a parse failure.
                Document = (IDocument)JsonConvert.DeserializeObject(input, docType, new JsonSerializerSettings()
                {
                    TypeNameHandling = TypeNameHandling.Auto,
                    SerializationBinder = new DocumentSerializationBinder()
                });
            }
            catch (Exception ex)
            {
                this.Log().Error("Exception hit while loading {0}:\n{1}", fullPath, ex);
                this.CurrentStatus = Status.Unavailable;
                throw;
            }
        }
    }
}
