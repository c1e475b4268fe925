/*
 * Builds and maintains one preview per element of the current layout, and connects each preview to
 * the card-data field that has the same name and a supported type. Setting LayoutViewModel
 * rebuilds the preview list and watches the layout's element collection, keeping the list
 * index-aligned with the elements through adds and removes. Setting CardDataViewModel assigns
 * fields to the existing previews and watches the field collection to attach or detach fields as
 * they come and go. A per-preview subscription to FieldName re-runs the field lookup when an
 * element is renamed. Dispose tears down the layout bindings, disposing every preview.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;

using Core.Drawing;
using Core.Util;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;

using ReactiveUI;

namespace Core.View_Models.Card_Preview {
    public class CardPreviewViewModel : ReactiveObject, IDisposable {
        /// <summary>
        /// Change tracking is on so property changes of the previews surface through the list's
        /// item notifications, not only adds and removes.
        /// </summary>
        private readonly ReactiveList<BaseFieldPreviewViewModel> _previews = new ReactiveList<BaseFieldPreviewViewModel> { ChangeTrackingEnabled = true };
        private readonly WorkspaceViewModel _workspaceViewModel;
        private CardDataViewModel _cardDataViewModel;
        private LayoutViewModel _layoutViewModel;
        private bool _includeBleed;
        private Size _ppi;
        private bool _disposed;

        private IDisposable _sizeObservable;
        private IDisposable _fieldsChanged;
        private IDisposable _elementsChanged;
        /// <summary>
        /// One FieldName subscription per live preview, keyed by the preview, so that removing an
        /// element can release just that preview's subscription.
        /// </summary>
        private Dictionary<BaseFieldPreviewViewModel, IDisposable> _previewFieldChangeDisposables = new Dictionary<BaseFieldPreviewViewModel, IDisposable>();

        public CardPreviewViewModel( WorkspaceViewModel workspaceVm ) {
            if ( workspaceVm == null ) {
                throw new ArgumentNullException( nameof( workspaceVm ) );
            }

            _workspaceViewModel = workspaceVm;
        }

        ~CardPreviewViewModel() {
            Dispose( true );
        }

        public CardDataViewModel CardDataViewModel {
            get {
                return _cardDataViewModel;
            }
            // There is no equality check, so assigning the same card data again unbinds and
            // rebinds it; no property-changed notification is raised for this property.
            set {
                if ( _cardDataViewModel != null ) {
                    UnbindCardData();
                }

                _cardDataViewModel = value;

                if ( _cardDataViewModel != null ) {
                    BindCardData();
                }
            }
        }

        public LayoutViewModel LayoutViewModel {
            get {
                return _layoutViewModel;
            }
            set {
                // Same-instance assignment returns early, so the previews are not rebuilt and no
                // notification is raised.
                if ( _layoutViewModel == value ) {
                    return;
                }

                if ( _layoutViewModel != null ) {
                    UnbindLayout();
                }

                _layoutViewModel = value;

                if ( _layoutViewModel != null ) {
                    BindLayout();
                }

                this.RaisePropertyChanged();
            }
        }

        public IReadOnlyReactiveList<BaseFieldPreviewViewModel> PreviewFields {
            get {
                return _previews;
            }
        }

        /// <summary>
        /// Without a layout this is the default Size; with one, IncludeBleed selects FullSize over
        /// Size.
        /// </summary>
        public Size DisplaySize {
            get {
                return ( _layoutViewModel != null ?
                            ( IncludeBleed ?
                                _layoutViewModel.FullSize :
                                _layoutViewModel.Size ) :
                            default( Size ) );
            }
        }

        public bool IncludeBleed {
            get {
                return _includeBleed;
            }
            set {
                this.RaiseAndSetIfChanged( ref _includeBleed, value );
                // Raised unconditionally, even when IncludeBleed did not change.
                this.RaisePropertyChanged( nameof( DisplaySize ) );
            }
        }

        /// <summary>
        /// Pixels per inch of current platform
        /// </summary>
        public Size Ppi {
            get {
                return _ppi;
            }
            set {
                this.RaiseAndSetIfChanged( ref _ppi, value );
            }
        }

        private void UnbindCardData() {
            _fieldsChanged?.Dispose();
            _fieldsChanged = null;

            // Clearing each preview's field makes colour previews fall back to watching their
            // element's colour.
            foreach ( var fieldPreview in PreviewFields ) {
                fieldPreview.FieldViewModel = null;
            }
        }

        /// <summary>
        /// Fields are matched to the existing previews before the collection subscription starts;
        /// the guard catches a second binding without an unbind in between.
        /// </summary>
        private void BindCardData() {
            foreach ( var fieldPreview in PreviewFields ) {
                AssignFieldForPreview( fieldPreview );
            }

            if ( _fieldsChanged != null ) {
                throw new InvalidOperationException( "Attempting to bind card data when it is already bound" );
            }
            _fieldsChanged = _cardDataViewModel.Fields.Changed
                .Subscribe( HandleFieldsCollectionChanged );
        }

        private void UnbindLayout() {
            _sizeObservable?.Dispose();
            _sizeObservable = null;

            _elementsChanged?.Dispose();
            _elementsChanged = null;

            // Previews are disposed with the layout because each holds subscriptions on its
            // element.
            _previews.ForEach( a => a.Dispose() );
            _previews.Clear();

            _previewFieldChangeDisposables.ForEach( pair => pair.Value.Dispose() );
            _previewFieldChangeDisposables.Clear();
        }

        private void BindLayout() {
            foreach ( var element in _layoutViewModel.Elements ) {
                _previews.Add( CreatePreviewForElement( element ) );
            }

            if ( _elementsChanged != null ) {
                throw new InvalidOperationException( "Attempting to bind layout when it is already bound" );
            }
            _elementsChanged = _layoutViewModel.Elements.Changed
                .Subscribe( HandleElementsCollectionChanged );

            // Size and Bleed are both watched, since DisplaySize with bleed follows FullSize.
            _sizeObservable = _layoutViewModel.WhenAnyValue( vm => vm.Size, vm => vm.Bleed ).Subscribe( _ => this.RaisePropertyChanged( nameof( DisplaySize ) ) );
        }

        /// <summary>
        /// Only text, image and colour elements are supported; any other element type throws, which
        /// stops BindLayout or the add handler partway.
        /// </summary>
        private BaseFieldPreviewViewModel CreatePreviewForElement( ElementViewModel element ) {
            BaseFieldPreviewViewModel preview;
            if ( element is TextElementViewModel ) {
                preview = new TextFieldPreviewViewModel( element as TextElementViewModel, this, _workspaceViewModel );
            } else if ( element is ImageElementViewModel ) {
                preview = new ImageFieldPreviewViewModel( element as ImageElementViewModel, this );
            } else if ( element is ColorElementViewModel ) {
                preview = new ColorFieldPreviewViewModel( element as ColorElementViewModel, this );
            } else {
                throw new InvalidOperationException( $"Cannot create preview for {element.GetType().Name} element" );
            }

            // Because WhenAnyValue emits immediately, this runs AssignFieldForPreview as soon as
            // the preview is created, and again on every rename.
            _previewFieldChangeDisposables.Add( preview, preview.WhenAnyValue( vm => vm.FieldName ).Subscribe( _ => AssignFieldForPreview( preview ) ) );

            return preview;
        }

        /// <summary>
        /// Without card data or with an empty field name the preview is left untouched.
        /// </summary>
        private void AssignFieldForPreview( BaseFieldPreviewViewModel preview ) {
            if ( _cardDataViewModel == null ) {
                return;
            }
            if ( string.IsNullOrEmpty( preview.FieldName ) ) {
                return;
            }
            foreach ( var field in _cardDataViewModel.Fields ) {
                // The loop does not stop at the first match, so with duplicate names and types the
                // last matching field wins. If nothing matches, any previous field stays assigned.
                if ( field.FieldName == preview.FieldName && field.GetType() == preview.SupportedFieldType ) {
                    preview.FieldViewModel = field;
                }
            }
        }

        /// <summary>
        /// Card data previews are not cleared here; only the field subscription is released before
        /// the layout is torn down.
        /// </summary>
        private void Dispose( bool finalize ) {
            if ( _disposed ) return;

            _fieldsChanged?.Dispose();
            UnbindLayout();

            _disposed = true;
        }

        /// <summary>
        /// Only Add and Remove are handled; Reset, Replace and Move events change no preview.
        /// </summary>
        private void HandleFieldsCollectionChanged( NotifyCollectionChangedEventArgs args ) {
            switch( args.Action ) {
                case NotifyCollectionChangedAction.Add:
                    foreach ( var field in args.NewItems.Cast<FieldViewModel>() ) {
                        foreach ( var fieldPreview in PreviewFields ) {
                            // Only previews with no field yet are filled, so among fields added in
                            // one event the first match wins, unlike the last-wins lookup in
                            // AssignFieldForPreview.
                            if ( fieldPreview.FieldViewModel == null && fieldPreview.FieldName == field.FieldName && fieldPreview.SupportedFieldType == field.GetType() ) {
                                fieldPreview.FieldViewModel = field;
                            }
                        }
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    foreach ( var field in args.OldItems.Cast<FieldViewModel>() ) {
                        foreach ( var fieldPreview in PreviewFields ) {
                            // Removal compares by reference, so only previews holding that exact
                            // field instance are cleared.
                            if ( fieldPreview.FieldViewModel == field ) {
                                fieldPreview.FieldViewModel = null;
                            }
                        }
                    }
                    break;
            }
        }

        /// <summary>
        /// Keeps _previews at the same indexes as the layout's elements; Replace, Move and Reset
        /// are not handled.
        /// </summary>
        private void HandleElementsCollectionChanged( NotifyCollectionChangedEventArgs args ) {
            switch ( args.Action ) {
                case NotifyCollectionChangedAction.Add:
                    // Inserting each new preview at a rising index keeps the order:
                    // NewStartingIndex 2 with two elements places them at 2 and 3.
                    var insertionStart = args.NewStartingIndex;
                    foreach ( var newElement in args.NewItems.Cast<ElementViewModel>() ) {
                        var newPreview = CreatePreviewForElement( newElement );
                        AssignFieldForPreview( newPreview );
                        _previews.Insert( insertionStart, newPreview );
                        insertionStart++;
                    }
                    break;
                case NotifyCollectionChangedAction.Remove:
                    // The index is not advanced, because each RemoveAt shifts the next removed
                    // preview down into the same slot. OldStartingIndex 1 with two elements
                    // removes index 1 twice.
                    var removedStart = args.OldStartingIndex;
                    foreach ( var removed in args.OldItems.Cast<ElementViewModel>() ) {
                        // A preview at this index for a different element means the list has
                        // fallen out of alignment, so this throws before anything is disposed.
                        if ( _previews[removedStart].ElementViewModel != removed ) {
                            throw new InvalidOperationException( "Mismatch between removed element and element preview" );
                        }
                        // The removed preview is disposed with its FieldName subscription.
                        _previews[removedStart].FieldViewModel = null;
                        _previewFieldChangeDisposables[_previews[removedStart]].Dispose();
                        _previewFieldChangeDisposables.Remove( _previews[removedStart] );
                        _previews[removedStart].Dispose();
                        _previews.RemoveAt( removedStart );
                    }
                    break;
            }
        }

        public void Dispose() {
            Dispose( false );
        }
    }
}
