/*
 * Exposes a text card field as a nullable colour and as the text other code exchanges, both
 * through Color.Parse and Color.ToString.
 */
using Core.Documents;
using Core.Drawing;

using ReactiveUI;

namespace Core.View_Models.Data_Set {
    /// <summary>
    /// Colour field stored as "#AARRGGBB" text; text that is no colour reads as null.
    /// </summary>
    public class ColorFieldViewModel : FieldViewModel {
        public ColorFieldViewModel( CardField field ) : base( field ) { }

        public Color? Color {
            get {
                return Drawing.Color.Parse( _field.Value );
            }
            set {
                // A null colour stores null text, and comparing with the stored text keeps an
                // unchanged colour from raising a change.
                var text = value?.ToString();
                if ( text != _field.Value ) {
                    _field.Value = text;
                    this.RaisePropertyChanged();
                }
            }
        }

        public override string ExternalValue {
            get {
                return this.Color?.ToString();
            }
            set {
                this.Color = Drawing.Color.Parse( value );
            }
        }
    }
}
