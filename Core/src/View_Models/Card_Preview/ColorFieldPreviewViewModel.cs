/*
 * Preview for a colour element that shows either the element's own colour or the colour of an
 * assigned colour field. Exactly one colour subscription is kept in _colorDisposable. It targets
 * the field when one is assigned and the element otherwise, and is swapped whenever FieldViewModel
 * changes. Each swap and each underlying colour change raises Color so the view redraws.
 */
using System;

using Core.Drawing;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;

using ReactiveUI;

namespace Core.View_Models.Card_Preview {
    public class ColorFieldPreviewViewModel : BaseFieldPreviewViewModel {
        private readonly ColorElementViewModel _colorElementViewModel;
        private ColorFieldViewModel _colorFieldViewModel;
        /// <summary>
        /// Replaced on every rebind, so it is tracked apart from the shared disposables list.
        /// </summary>
        private IDisposable _colorDisposable;

        public Color Color {
            get {
                // A bound element with no field assigned yields null here, which is shown as
                // Transparent.
                Color? color = (_colorElementViewModel.IsBoundToField ? _colorFieldViewModel?.Color : _colorElementViewModel.Color);
                return color ?? Color.Transparent;
            }
        }

        public ColorFieldPreviewViewModel( ColorElementViewModel colorElemVm, CardPreviewViewModel parent ) : base( colorElemVm, parent ) {
            if ( colorElemVm == null ) {
                throw new ArgumentNullException( nameof( colorElemVm ) );
            }

            _colorElementViewModel = colorElemVm;

            // A bound element gets no colour subscription until the parent assigns a field.
            if ( !colorElemVm.IsBoundToField ) {
                BindToElemColor();
            }
        }

        public override FieldViewModel FieldViewModel {
            get {
                return _colorFieldViewModel;
            }
            set {
                // Reassigning the current field returns early, so the subscription is not rebuilt.
                if ( value == _colorFieldViewModel ) {
                    return;
                }
                // A wrong field type throws before anything changes; null is allowed and means
                // detach.
                if ( value != null && !( value is ColorFieldViewModel ) ) {
                    throw new InvalidCastException( "ColorFieldPreviewViewModel can only use ColorFieldViewModels" );
                }

                // The old subscription is always released first, so at most one colour source is
                // watched.
                UnbindColor();

                _colorFieldViewModel = (ColorFieldViewModel)value;
                this.RaisePropertyChanged();

                // After the field is cleared, the element's colour is watched, whether or not the
                // element is still marked bound.
                if ( value == null ) {
                    BindToElemColor();
                } else {
                    BindToFieldColor();
                }
            }
        }

        public override Type SupportedFieldType {
            get {
                return typeof( ColorFieldViewModel );
            }
        }

        public override ElementViewModel ElementViewModel {
            get {
                return _colorElementViewModel;
            }
        }

        /// <summary>
        /// The colour subscription is replaced on every rebind, so it is disposed here rather than
        /// kept in the shared disposables.
        /// </summary>
        protected override void Dispose( bool finalize ) {
            UnbindColor();
            base.Dispose( finalize );
        }

        private void UnbindColor() {
            _colorDisposable?.Dispose();
            _colorDisposable = null;
        }

        private void BindToElemColor() {
            _colorDisposable = _colorElementViewModel.WhenAnyValue( elem => elem.Color )
                .Subscribe( _ => this.RaisePropertyChanged( nameof( Color ) ) );
        }

        private void BindToFieldColor() {
            _colorDisposable = _colorFieldViewModel.WhenAnyValue( field => field.Color )
                .Subscribe( _ => this.RaisePropertyChanged( nameof( Color ) ) );
        }
    }
}
