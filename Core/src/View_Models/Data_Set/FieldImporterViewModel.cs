/*
 * One row of an import setup: a field key, its type, whether to include it and whether it serves
 * as the identifier. Include gates the identifier choice, and CanBeId mirrors Include for the
 * view.
 */
using Core.Documents;

using ReactiveUI;

namespace Core.View_Models.Data_Set {
    public class FieldImporterViewModel : ReactiveObject {
        private string _key;
        private FieldType _fieldType;
        /// <summary>
        /// Fields start included and not marked as the identifier.
        /// </summary>
        private bool _include = true;
        private bool _isId;

        public string Key {
            get {
                return _key;
            }
            set {
                this.RaiseAndSetIfChanged(ref _key, value);
            }
        }

        public FieldType FieldType {
            get {
                return _fieldType;
            }
            set {
                this.RaiseAndSetIfChanged(ref _fieldType, value);
            }
        }

        public bool Include {
            get {
                return _include;
            }
            set {
                this.RaiseAndSetIfChanged(ref _include, value);
                // CanBeId is derived from Include and has no setter, so its change must be raised
                // by hand.
                this.RaisePropertyChanged(nameof(CanBeId));
                // Excluding a field also drops its identifier role; re-including it does not
                // restore that role.
                if (!value) IsId = false;
            }
        }

        public bool IsId {
            get {
                return _isId;
            }
            set {
                this.RaiseAndSetIfChanged(ref _isId, value);
            }
        }

        public bool CanBeId {
            get {
                return Include;
            }
        }
    }
}
