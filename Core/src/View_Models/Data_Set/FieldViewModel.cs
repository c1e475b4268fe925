/*
 * Base for the view models of one card data field, wrapping a CardField whose Key serves as the
 * field name. Subclasses expose CardField.Value in their own form and through the common
 * ExternalValue string.
 */
using System;

using Core.Documents;

using ReactiveUI;

namespace Core.View_Models.Data_Set {
    public abstract class FieldViewModel : ReactiveObject {
        /// <summary>
        /// Shared with subclasses, which read and write its Value directly.
        /// </summary>
        protected readonly CardField _field;

        public abstract string ExternalValue { get; set; }

        public string FieldName {
            get {
                return _field.Key;
            }
            set {
                // The change is written straight into the CardField and raised only when the key
                // actually differs. Unlike the constructor, this setter accepts an empty key.
                if ( _field.Key != value ) {
                    _field.Key = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        protected FieldViewModel( CardField field ) {
            if ( field == null ) {
                throw new ArgumentNullException( nameof( field ) );
            }
            // A null or empty key is rejected so that name matching against previews always has a
            // name.
            if ( string.IsNullOrEmpty( field.Key ) ) {
                throw new ArgumentException( "Field must have a valid Key" );
            }

            _field = field;
        }
    }
}
