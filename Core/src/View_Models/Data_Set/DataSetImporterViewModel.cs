/*
 * Drives the import dialog as a chain of reactions: setting FilePath picks an importer by
 * extension and lists the file's subsections, selecting the first and loading its headers, and a
 * change of Subsection or UseFirstRowHeaders loads the headers again. Each header load resets
 * IdColumn and watches every header's Include so ViableIdColumns and IdColumn follow it. CanImport
 * needs an importer and at least one header; LoadCards then reads with the current choices. The
 * importer is owned here and released on each new file and on Dispose.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Disposables;
using System.Reactive.Linq;

using Core.Documents;
using Core.Util;
using Core.Util.Importers;

using ReactiveUI;

using Splat;

namespace Core.View_Models.Data_Set {
    /// <summary>
    /// The choices of a data set import: the file, its section, which columns are imported and
    /// which one gives the card ids. The importer is picked by the file's extension.
    /// </summary>
    public class DataSetImporterViewModel : ReactiveObject, IDisposable {
        private readonly string _startDirectory;
        /// <summary>
        /// Assigning a new subscription disposes the previous one, so the headers of an earlier
        /// load stop driving IdColumn.
        /// </summary>
        private readonly SerialDisposable _includeChanges = new SerialDisposable();
        private IDataSetImporter _importer;
        private string _filePath;
        private List<string> _subsections = new List<string>();
        private string _subsection;
        private bool _useFirstRowHeaders = true;
        private bool _overwriteExistingData;
        private List<FieldImporterViewModel> _headers = new List<FieldImporterViewModel>();
        private string _idColumn;
        private bool _canImport;

        public DataSetImporterViewModel( string startDirectory ) {
            _startDirectory = startDirectory;

            SelectFile = ReactiveCommand.Create( DoSelectFile );

            // Skip(1) drops the value WhenAnyValue emits on subscription, so nothing loads before
            // a path is set.
            this.WhenAnyValue( vm => vm.FilePath ).Skip( 1 ).Subscribe( _ => LoadFile() );
            // Skipped once for the same reason; when LoadFile changes Subsection, both this
            // reaction and LoadFile's own call load the headers.
            this.WhenAnyValue( vm => vm.Subsection, vm => vm.UseFirstRowHeaders ).Skip( 1 ).Subscribe( _ => LoadHeaders() );
        }

        public string FilePath {
            get { return _filePath; }
            set { this.RaiseAndSetIfChanged( ref _filePath, value ); }
        }

        public List<string> Subsections {
            get { return _subsections; }
            private set { this.RaiseAndSetIfChanged( ref _subsections, value ); }
        }

        public string Subsection {
            get { return _subsection; }
            set { this.RaiseAndSetIfChanged( ref _subsection, value ); }
        }

        public bool UseFirstRowHeaders {
            get { return _useFirstRowHeaders; }
            set { this.RaiseAndSetIfChanged( ref _useFirstRowHeaders, value ); }
        }

        /// <summary>
        /// Whether the imported cards replace the data set's cards rather than join them.
        /// </summary>
        public bool OverwriteExistingData {
            get { return _overwriteExistingData; }
            set { this.RaiseAndSetIfChanged( ref _overwriteExistingData, value ); }
        }

        public List<FieldImporterViewModel> Headers {
            get { return _headers; }
            private set { this.RaiseAndSetIfChanged( ref _headers, value ); }
        }

        /// <summary>
        /// The keys of the included columns.
        /// </summary>
        public List<string> ViableIdColumns => Headers.Where( header => header.CanBeId ).Select( header => header.Key ).ToList();

        /// <summary>
        /// The key of the column giving the card ids; null for ids made from the file name.
        /// </summary>
        public string IdColumn {
            get { return _idColumn; }
            set {
                this.RaiseAndSetIfChanged( ref _idColumn, value );
                // Marks each header whose key equals the new value as the id and clears the rest;
                // null clears them all.
                Headers.ForEach( header => header.IsId = header.Key == value );
            }
        }

        public bool CanImport {
            get { return _canImport; }
            private set { this.RaiseAndSetIfChanged( ref _canImport, value ); }
        }

        public ReactiveCommand<Unit, Unit> SelectFile { get; }

        /// <summary>
        /// Tells why a file cannot be imported.
        /// </summary>
        public Interaction<string, Unit> ImportError { get; } = new Interaction<string, Unit>();

        public List<CardData> LoadCards() {
            // Needs an importer, which CanImport vouches for; DataSetViewModel checks CanImport
            // before calling.
            return _importer.LoadCards( FilePath, Subsection, UseFirstRowHeaders, Headers );
        }

        public void Dispose() {
            _includeChanges.Dispose();
            _importer?.Dispose();
            _importer = null;
        }

        private void DoSelectFile() {
            string path;
            if ( Locator.Current.GetService<IFileSystem>().GetDataSetImportFile( _startDirectory, out path ) ) {
                FilePath = path;
            }
        }

        /// <summary>
        /// A path to no file clears the choices quietly, as it may still be being typed.
        /// </summary>
        private void LoadFile() {
            // The old importer is released first, so a new file that fails leaves none behind and
            // CanImport becomes false.
            _importer?.Dispose();
            _importer = null;
            var subsections = new List<string>();
            if ( !string.IsNullOrEmpty( FilePath ) && Locator.Current.GetService<IFileSystem>().Exists( FilePath ) ) {
                var extension = Path.GetExtension( FilePath );
                try {
                    _importer = DataSetImportHelpers.GetImporterForExtension( extension );
                    if ( _importer == null ) {
                        // Subscribing is what runs the interaction's handler; its result is not
                        // waited for.
                        ImportError.Handle( $"No importer takes files of type \"{extension}\"" ).Subscribe();
                    } else {
                        subsections = _importer.GetSubsections( FilePath );
                    }
                } catch ( Exception ex ) {
                    // The importer may already exist when GetSubsections throws, so it is released
                    // here as well.
                    _importer?.Dispose();
                    _importer = null;
                    ReportImportError( ex );
                }
            }
            // A missing file, an unknown extension or a failure all arrive here with no
            // subsections, so Subsection becomes null and LoadHeaders yields no headers.
            Subsections = subsections;
            Subsection = subsections.FirstOrDefault();
            LoadHeaders();
        }

        /// <summary>
        /// A file that cannot be parsed is reported and leaves no columns to import.
        /// </summary>
        private void LoadHeaders() {
            try {
                // With no importer this gives an empty list instead of calling anything.
                Headers = _importer?.LoadHeaders( FilePath, Subsection, UseFirstRowHeaders ) ?? new List<FieldImporterViewModel>();
            } catch ( Exception ex ) {
                Headers = new List<FieldImporterViewModel>();
                ReportImportError( ex );
            }
            IdColumn = null;
            // Merge joins the Include flags of all headers into one stream; each WhenAnyValue also
            // fires on subscription, so the handler runs once per header straight away.
            _includeChanges.Disposable = Headers.Select( header => header.WhenAnyValue( h => h.Include ) ).Merge()
                .Subscribe( _ => {
                    this.RaisePropertyChanged( nameof( ViableIdColumns ) );
                    // Excluding the id column clears IdColumn, whose setter also clears IsId on
                    // every header.
                    if ( !ViableIdColumns.Contains( IdColumn ) ) {
                        IdColumn = null;
                    }
                } );
            CanImport = _importer != null && Headers.Any();
        }

        private void ReportImportError( Exception ex ) {
            this.Log().Error( "Failed to open {0} for import:\n{1}", FilePath, ex );
            // The inner exception's message is shown when there is one, else the exception's own;
            // the full exception goes only to the log.
            ImportError.Handle( $"{Path.GetFileName( FilePath )} cannot be imported: {( ex.InnerException ?? ex ).Message}" ).Subscribe();
        }
    }
}
