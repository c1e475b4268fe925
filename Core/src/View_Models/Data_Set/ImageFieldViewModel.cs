/*
 * Image field that stores a path in CardField.Value and combines it with a root directory given at
 * construction. ExternalValue converts between that stored path and the form given by the File
 * helpers with Root. SelectPath asks the file system service for an image and stores the chosen
 * result against Root.
 */
using Core.Documents;
using Core.Util;

using ReactiveUI;

using Splat;

namespace Core.View_Models.Data_Set {
    public class ImageFieldViewModel : FieldViewModel {
        private readonly string _root;

        public ImageFieldViewModel( CardField field, string root ) : base( field ) {
            _root = root;

            // The command runs DoSelectPath with no arguments and no can-execute condition.
            SelectPath = ReactiveUI.ReactiveCommand.Create( DoSelectPath );
        }

        public ReactiveUI.ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SelectPath {
            get;
            protected set;
        }

        /// <summary>
        /// Raw stored value; raised only when it changes.
        /// </summary>
        public string Path {
            get {
                return _field.Value;
            }
            set {
                if (value != _field.Value) {
                    _field.Value = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        /// <summary>
        /// Reads pass Root and Path through File.GetFullPath, and writes go back through
        /// File.GetRelativePath with Root, setting Path.
        /// </summary>
        public override string ExternalValue {
            get {
                return File.GetFullPath(Root, Path);
            }
            set {
                Path = File.GetRelativePath( value, Root );
            }
        }

        public string Root {
            get {
                return _root;
            }
        }

        private void DoSelectPath() {
            // The file system service is resolved from the Splat locator on every call.
            var fileSystem = Locator.Current.GetService<IFileSystem>();
            var imagePath = default(string);
            // The current full path is passed as the starting point, and Path is updated only when
            // the service returns true, so a declined selection leaves it unchanged.
            if ( fileSystem.GetExistingImage( File.GetFullPath( Root, Path ), out imagePath ) ) {
                Path = File.GetRelativePath( imagePath, _root );
            }
        }
    }
}
