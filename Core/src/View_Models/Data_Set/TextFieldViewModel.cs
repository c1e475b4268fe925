/*
 * Text field whose Text reads and writes CardField.Value directly, raising a change only when the
 * value differs.
 */
using Core.Documents;

using ReactiveUI;

namespace Core.View_Models.Data_Set {
    public class TextFieldViewModel : FieldViewModel {
        public TextFieldViewModel( CardField field ) : base( field ) { }

        public string Text {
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
        /// Maps one-to-one onto Text, so external writes raise the same change notification.
        /// </summary>
        public override string ExternalValue {
            get {
                return this.Text;
            }
            set {
                this.Text = value;
            }
        }
    }
}
