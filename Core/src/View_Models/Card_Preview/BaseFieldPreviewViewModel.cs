/*
 * Base for a preview item that mirrors one layout element, re-exposing its position, size,
 * rotation and corner settings and raising change notifications for them. The constructor
 * subscribes to the element's FieldName, IsBoundToField and geometry properties, and every
 * subscription goes into one shared list that Dispose releases a single time. Subclasses supply
 * the element, the field type they accept and a settable FieldViewModel. The parent
 * CardPreviewViewModel assigns that field, and this base clears it when the element is unbound or
 * renamed to a field it no longer matches.
 */
using System;
using System.Collections.Generic;
using System.Reactive.Linq;

using Core.Drawing;
using Core.Util;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;

using ReactiveUI;

namespace Core.View_Models.Card_Preview {
    public abstract class BaseFieldPreviewViewModel : ReactiveObject, IDisposable {
        /// <summary>
        /// Holds every subscription made in the constructor; subclasses may add their own so one
        /// Dispose call releases them all.
        /// </summary>
        protected readonly List<IDisposable> _disposables = new List<IDisposable>();
        private string _fieldName;
        /// <summary>
        /// Set once disposal has run, so repeated Dispose calls, including the one from the
        /// finalizer, do nothing.
        /// </summary>
        protected bool _disposed;

        public CardPreviewViewModel Parent {
            get;
            private set;
        }

        /// <summary>
        /// Subclass setters decide which field types they accept; setting null is how this base and
        /// the parent detach a preview from its data.
        /// </summary>
        public abstract FieldViewModel FieldViewModel { get; set; }

        /// <summary>
        /// Compared against a field's exact runtime type when the parent looks for a matching
        /// field, so a subclass of the supported type would not match.
        /// </summary>
        public abstract Type SupportedFieldType { get; }

        public string FieldName {
            get {
                return _fieldName;
            }
            protected set {
                this.RaiseAndSetIfChanged(ref _fieldName, value);
            }
        }

        public Point Origin {
            get {
                return ElementViewModel.Origin;
            }
        }

        /// <summary>
        /// Gets the ElementViewModel that represents the layout element for this preview
        /// </summary>
        public abstract ElementViewModel ElementViewModel { get; }

        public Size Size {
            get {
                return ElementViewModel.Size;
            }
        }

        public float Orientation {
            get {
                return ElementViewModel.Orientation;
            }
        }

        public float CornerRadius {
            get {
                return ElementViewModel.CornerRadius;
            }
        }

        public ElementViewModel.RoundedCornersFlags RoundedCorners {
            get {
                return ElementViewModel.RoundedCorners;
            }
        }

        /// <summary>
        /// Both arguments are required; the element is not stored here, so subclasses must return
        /// it from ElementViewModel for the geometry properties to work.
        /// </summary>
        protected BaseFieldPreviewViewModel( ElementViewModel elementVm, CardPreviewViewModel parent ) {
            if ( elementVm == null ) {
                throw new ArgumentNullException( nameof( elementVm ) );
            }
            if ( parent == null ) {
                throw new ArgumentNullException( nameof( parent ) );
            }

            Parent = parent;

            FieldName = elementVm.FieldName;

            // WhenAnyValue emits the current value on subscribe, so these handlers also run once
            // here, before the subclass constructor body has set its own fields.
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.FieldName )
                .Subscribe( name => {
                    FieldName = name;
                    // FieldName is set first, which lets the parent's FieldName subscription
                    // assign a matching field. If one was found its name equals the new name and
                    // it is kept; otherwise the old field with the old name is cleared.
                    if (FieldViewModel != null && FieldViewModel.FieldName != name) {
                        FieldViewModel = null;
                    }
                } ) );

            // Only the transition to unbound acts; becoming bound leaves the field empty until the
            // parent assigns one.
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.IsBoundToField )
                .Where( isBound => !isBound )
                .Subscribe( _ => {
                    FieldViewModel = null;
                } ) );

            // These forward the element's geometry changes so that bindings on this preview
            // refresh, because the getters above read straight through to the element.
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.Origin ).Subscribe( _ => this.RaisePropertyChanged( nameof( Origin ) ) ) );
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.Size ).Subscribe( _ => this.RaisePropertyChanged( nameof( Size ) ) ) );
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.Orientation ).Subscribe( _ => this.RaisePropertyChanged( nameof( Orientation ) ) ) );
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.CornerRadius ).Subscribe( _ => this.RaisePropertyChanged( nameof( CornerRadius ) ) ) );
            _disposables.Add( elementVm.WhenAnyValue( vm => vm.RoundedCorners ).Subscribe( _ => this.RaisePropertyChanged( nameof( RoundedCorners ) ) ) );
        }

        ~BaseFieldPreviewViewModel() {
            Dispose( true );
        }

        /// <summary>
        /// The flag is ignored here; the finalizer passes true and the public Dispose passes false.
        /// </summary>
        protected virtual void Dispose( bool finalize ) {
            if ( _disposed ) return;

            _disposables.ForEach( a => a.Dispose() );
            _disposables.Clear();

            _disposed = true;
        }

        public void Dispose() {
            Dispose( false );
        }
    }
}
