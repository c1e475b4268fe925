/*
 * Binds the layout editor to a LayoutViewModel whenever the DataContext changes. It clears the
 * properties panel and element views, applies the undo stack size from settings, and builds a card
 * preview that draws the layout with bleed at ElementView.UnitsPerInch. Each layout element gets
 * an ElementView on the element canvas, and all of them are rebuilt whenever the element
 * collection changes. A selection in the element list marks elements as selected and swaps in a
 * properties view for the element's type, disposing the previous one.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive.Disposables;
using System.Reactive.Linq;
using System.Windows;
using System.Windows.Controls;
using CardEditor.Properties;
using CardEditor.Util;
using Core.Util;
using Core.View_Models.Card_Preview;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using ReactiveUI;
using Size = Core.Drawing.Size;

namespace CardEditor.Views.Layout
{
	/// <summary>
	/// The layout editor: its size and bleed, the elements placed on a zoomed preview of the
	/// layout, their list in drawing order, and the selected element's properties.
	/// </summary>
	public partial class LayoutView : UserControl
	{
		private readonly SerialDisposable _bindings = new SerialDisposable();
		private readonly List<IElementView> _elementViews = new List<IElementView>();
		private IPropertiesView _propertiesView;
		private CardPreviewViewModel _preview;

		public LayoutView()
		{
			this.InitializeComponent();
			// The dropped element stays selected.
			new ReorderHelper( this.ElementList ).ItemReordered += ( sender, args ) => this.ElementList.SelectedItem = args.Item;
			this.DataContextChanged += ( sender, args ) => this.Bind( args.NewValue as LayoutViewModel );
		}

		private LayoutViewModel ViewModel => this.DataContext as LayoutViewModel;

		private void Bind( LayoutViewModel layout )
		{
			// The old layout's properties view and element views are disposed first, including
			// when the context is cleared.
			this.ShowProperties( null );
			this.ClearElementViews();
			if ( layout == null )
			{
				this._bindings.Disposable = null;
				return;
			}

			// The undo stack size is read from the settings at bind time.
			layout.UndoStackSize = Settings.Default.UndoStackSize;
			this._preview = new CardPreviewViewModel( layout.Workspace ) { LayoutViewModel = layout, Ppi = new Size( (float)ElementView.UnitsPerInch, (float)ElementView.UnitsPerInch ), IncludeBleed = true };
			this.Preview.ViewModel = this._preview;
			// Clears the card choice, so the new layout's preview starts without a card selected
			// in the picker.
			this.PreviewCard.SelectedItem = null;
			// The preview is disposed together with the bindings on the next rebind.
			this._bindings.Disposable = new CompositeDisposable(
				this._preview,
				layout.Elements.Changed.Subscribe( _ => this.CreateElementViews() ),
				layout.WhenAnyValue( vm => vm.Size, vm => vm.Bleed ).Subscribe( _ => this.ShowLayoutSize() ),
				new CompositeDisposable( new IHandleObservableErrors[] { layout.AddElement, layout.RemoveElement, layout.Undo, layout.Redo }
					.Select( command => command.ThrownExceptions.Subscribe( ex => MessageBox.Show( Window.GetWindow( this ), ex.Message, "Layout" ) ) ) ) );
			// The element views are built here once; later rebuilds come from collection changes.
			this.CreateElementViews();
		}

		private void ShowLayoutSize()
		{
			var layout = this.ViewModel;
			this.LayoutWidth.Text = layout.Size.Width.ToString( "0.###" );
			this.LayoutHeight.Text = layout.Size.Height.ToString( "0.###" );
			this.BleedWidth.Text = layout.Bleed.Width.ToString( "0.###" );
			this.BleedHeight.Text = layout.Bleed.Height.ToString( "0.###" );
			// The canvas is sized from FullSize in inches times UnitsPerInch.
			this.ElementCanvas.Width = layout.FullSize.Width * ElementView.UnitsPerInch;
			this.ElementCanvas.Height = layout.FullSize.Height * ElementView.UnitsPerInch;
		}

		/// <summary>
		/// Sizes must be positive and bleeds not negative; other values are shown back as they were.
		/// </summary>
		private void LayoutSizeChangedHandler( object sender, RoutedEventArgs args )
		{
			var layout = this.ViewModel;
			// A null from GetFloat fails the lifted comparison, so text that does not parse leaves
			// the size unchanged.
			var width = this.LayoutWidth.Text.GetFloat();
			var height = this.LayoutHeight.Text.GetFloat();
			if ( width > 0 && height > 0 )
			{
				layout.Size = new Size( width.Value, height.Value );
			}
			var bleedWidth = this.BleedWidth.Text.GetFloat();
			var bleedHeight = this.BleedHeight.Text.GetFloat();
			if ( bleedWidth >= 0 && bleedHeight >= 0 )
			{
				layout.Bleed = new Size( bleedWidth.Value, bleedHeight.Value );
			}
			// Redisplaying puts the stored values back into boxes whose text was rejected.
			this.ShowLayoutSize();
		}

		private void CreateElementViews()
		{
			this.ClearElementViews();
			var layout = this.ViewModel;
			foreach ( var element in layout.Elements )
			{
				// Each view takes the current zoom and the snap tolerance from settings.
				var view = new ElementView( element, () => layout.Elements )
				{
					Scale = (float)this.Zoom.Value,
					SnapTolerance = Settings.Default.SnapSensitivity
				};
				// Pressing on an element's view selects it in the list, which runs
				// ElementSelectionChangedHandler.
				view.PreviewMouseLeftButtonDown += ( sender, args ) => this.ElementList.SelectedItem = element;
				this._elementViews.Add( view );
				this.ElementCanvas.Children.Add( view );
			}
		}

		private void ClearElementViews()
		{
			// The views are disposed before the canvas is cleared.
			this._elementViews.ForEach( view => view.Dispose() );
			this._elementViews.Clear();
			this.ElementCanvas.Children.Clear();
		}

		/// <summary>
		/// The surface follows the slider through its binding; this also fires inside
		/// InitializeComponent, while Minimum coerces the slider's value.
		/// </summary>
		private void ZoomChangedHandler( object sender, RoutedPropertyChangedEventArgs<double> args )
		{
			// Updates only the views that exist; new views take the slider's value when they are
			// created.
			this._elementViews.ForEach( view => view.Scale = (float)args.NewValue );
		}

		private void PreviewCardChangedHandler( object sender, SelectionChangedEventArgs args )
		{
			// _preview is null until the first layout is bound.
			if ( this._preview != null )
			{
				this._preview.CardDataViewModel = this.PreviewCard.SelectedItem as CardDataViewModel;
			}
		}

		private void NoCardClickedHandler( object sender, RoutedEventArgs args )
		{
			this.PreviewCard.SelectedItem = null;
		}

		private void ElementSelectionChangedHandler( object sender, SelectionChangedEventArgs args )
		{
			// The element models' IsSelected flags follow the list's selection through the removed
			// and added items.
			args.RemovedItems.OfType<ElementViewModel>().ToList().ForEach( element => element.IsSelected = false );
			args.AddedItems.OfType<ElementViewModel>().ToList().ForEach( element => element.IsSelected = true );
			this.ShowProperties( this.ElementList.SelectedItem as ElementViewModel );
		}

		private void ShowProperties( ElementViewModel element )
		{
			// The previous view is disposed before it is replaced. A null or unknown element type
			// leaves the panel empty.
			this._propertiesView?.Dispose();
			switch ( element )
			{
				case ColorElementViewModel color:
					this._propertiesView = new ColorElementPropertiesView { ViewModel = color };
					break;
				case TextElementViewModel text:
					this._propertiesView = new TextElementPropertiesView( text );
					break;
				case ImageElementViewModel image:
					this._propertiesView = new ImageElementPropertiesView( image );
					break;
				default:
					this._propertiesView = null;
					break;
			}
			this.Properties.Content = this._propertiesView;
		}
	}
}
