/*
 * Wraps one stored card for binding: the constructor builds a field view model for each stored
 * field, chosen by that field's type, and AddField and RemoveField change the stored list and the
 * view model list together so the two stay in step. Change tracking on Fields lets an edit inside
 * any field reach listeners of the card itself, which the data set uses to mark itself dirty.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using Core.Documents;
using Core.Util;

using ReactiveUI;

namespace Core.View_Models.Data_Set {
    /// <summary>
    /// One card of a data set, with a field view model of its field's type for each field. A change
    /// of any field is raised as a change of Fields.
    /// </summary>
    public class CardDataViewModel : ReactiveObject {
        private readonly string _root;

        public CardDataViewModel( CardData data, IDictionary<string, FieldType> fieldTypes, string root ) {
            Data = data;
            _root = root;
            // Every stored field's key must be in fieldTypes; a key missing from it makes the
            // dictionary lookup throw.
            Fields.AddRange( data.Fields.Select( field => CreateField( field, fieldTypes[field.Key] ) ) );
            Fields.ChangeTrackingEnabled = true;
            Fields.ItemChanged.Subscribe( _ => this.RaisePropertyChanged( nameof( Fields ) ) );
        }

        public CardData Data { get; }

        public string Id {
            get {
                return Data.Id;
            }
            set {
                if ( value != Data.Id ) {
                    Data.Id = value;
                    this.RaisePropertyChanged();
                }
            }
        }

        public ReactiveList<FieldViewModel> Fields { get; } = new ReactiveList<FieldViewModel>();

        internal void AddField( CardField field, FieldType type ) {
            Data.Fields.Add( field );
            Fields.Add( CreateField( field, type ) );
        }

        internal void RemoveField( string key ) {
            Data.Fields.RemoveAll( field => field.Key == key );
            // Removing by key drops every stored field and every view model with that key,
            // duplicates included.
            Fields.RemoveAll( field => field.FieldName == key );
        }

        private FieldViewModel CreateField( CardField field, FieldType type ) {
            switch ( type ) {
                case FieldType.Image:
                    return new ImageFieldViewModel( field, _root );
                case FieldType.Color:
                    return new ColorFieldViewModel( field );
                default:
                    return new TextFieldViewModel( field );
            }
        }
    }
}
