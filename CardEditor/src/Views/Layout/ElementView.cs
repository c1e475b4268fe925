/*
 * Places one layout element on the editor's canvas and turns drags on it into changes of its view
 * model. A reposition control and a resize control, both layered over the outline, move or size
 * this grid directly while dragging. Their state changes feed TransformChanged: a drag start hands
 * both controls snap guides built from the layout and the other elements, then opens the view
 * model's transform; a drag end converts the canvas position back to inches and closes it.
 * View-model changes flow the other way through ShowTransform, and Dispose ends those
 * subscriptions.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reactive.Disposables;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using CardEditor.Controls;
using Core.View_Models.Layout;
using ReactiveUI;

namespace CardEditor.Views.Layout
{
	/// <summary>
	/// The outline of a placed element on the editor's canvas, in inches times 96. Dragging it
	/// moves it and dragging its edges resizes it, each drag recorded as one transform.
	/// </summary>
	public class ElementView : Grid, IElementView
	{
		/// <summary>
		/// WPF's device-independent units per inch, so inches times this give canvas units.
		/// </summary>
		public const double UnitsPerInch = 96;

		private readonly RepositionControl _reposition = new RepositionControl { Background = Brushes.Transparent };
		private readonly ResizeControl _resize = new ResizeControl();
		private readonly Border _outline = new Border { BorderThickness = new Thickness( 1 ) };
		private readonly CompositeDisposable _disposables = new CompositeDisposable();
		/// <summary>
		/// Called at the start of each drag, so the guides follow the elements as they are when the
		/// drag begins.
		/// </summary>
		private readonly Func<IEnumerable<ElementViewModel>> _others;

		/// <param name="others">The layout's other elements, whose edges and centres are snapped to.</param>
		public ElementView( ElementViewModel viewModel, Func<IEnumerable<ElementViewModel>> others )
		{
			this.ViewModel = viewModel;
			this._others = others;
			this.Children.Add( this._outline );
			this.Children.Add( this._reposition );
			this.Children.Add( this._resize );
			this._reposition.RepositionTarget = this;
			this._resize.ResizeTarget = this;
			// Both controls report here, and the IsTransformPending check in TransformChanged
			// keeps a start or end from being handled twice.
			this._reposition.IsRepositioningChanged += ( sender, args ) => this.TransformChanged( this._reposition.IsRepositioning );
			this._resize.IsResizingChanged += ( sender, args ) => this.TransformChanged( this._resize.IsResizing );

			// WhenAnyValue emits the current values at once, so the element is placed before it is
			// first shown; Bleed is watched because it shifts every element on the canvas.
			this._disposables.Add( viewModel.WhenAnyValue( vm => vm.Origin, vm => vm.Size, vm => vm.Orientation, vm => vm.Parent.Bleed )
				.Subscribe( _ => this.ShowTransform() ) );
			this._disposables.Add( viewModel.WhenAnyValue( vm => vm.IsSelected )
				.Subscribe( selected => this._outline.BorderBrush = selected ? Brushes.DodgerBlue : Brushes.Gray ) );
			this._disposables.Add( viewModel.WhenAnyValue( vm => vm.IsEditorVisible )
				.Subscribe( visible => this.Visibility = visible ? Visibility.Visible : Visibility.Collapsed ) );
		}

		public ElementViewModel ViewModel { get; }

		/// <summary>
		/// Forwarded to both drag controls so that moving and resizing use the same value.
		/// </summary>
		public float Scale
		{
			set
			{
				this._reposition.Scale = value;
				this._resize.Scale = value;
			}
		}

		public float SnapTolerance
		{
			set
			{
				this._reposition.HorizontalSnapTolerance = value;
				this._reposition.VerticalSnapTolerance = value;
				this._resize.HorizontalSnapTolerance = value;
				this._resize.VerticalSnapTolerance = value;
			}
		}

		private void ShowTransform()
		{
			var bleed = this.ViewModel.Parent.Bleed;
			// The canvas includes the bleed, so the origin is offset by it: an origin X of 0.25
			// with a bleed of 0.125 gives a left of 0.375 × 96 = 36.
			Canvas.SetLeft( this, ( this.ViewModel.Origin.X + bleed.Width ) * UnitsPerInch );
			Canvas.SetTop( this, ( this.ViewModel.Origin.Y + bleed.Height ) * UnitsPerInch );
			this.Width = this.ViewModel.Size.Width * UnitsPerInch;
			this.Height = this.ViewModel.Size.Height * UnitsPerInch;
			// Rotates about the centre, so changing the orientation leaves the element's centre
			// where it is.
			this.RenderTransform = new RotateTransform( this.ViewModel.Orientation, this.Width / 2, this.Height / 2 );
			this._reposition.Orientation = this.ViewModel.Orientation;
			this._resize.Orientation = this.ViewModel.Orientation;
		}

		/// <summary>
		/// A drag begins the element's transform with fresh snap points, and its end writes the
		/// new place back in inches; the size is read first, since the new place shows the old one.
		/// </summary>
		private void TransformChanged( bool isDragging )
		{
			// A drag start while a transform is already open is ignored, so the first recorded
			// state is kept.
			if ( isDragging && !this.ViewModel.IsTransformPending )
			{
				this.SetSnapPoints();
				this.ViewModel.BeginTransform();
			}
			else if ( !isDragging && this.ViewModel.IsTransformPending )
			{
				var bleed = this.ViewModel.Parent.Bleed;
				var size = new Core.Drawing.Size( (float)( this.Width / UnitsPerInch ), (float)( this.Height / UnitsPerInch ) );
				// This reverses ShowTransform: a left of 36 gives 36 / 96 − 0.125 = 0.25 inches.
				this.ViewModel.Origin = new Core.Drawing.Point(
					(float)( Canvas.GetLeft( this ) / UnitsPerInch ) - bleed.Width,
					(float)( Canvas.GetTop( this ) / UnitsPerInch ) - bleed.Height );
				this.ViewModel.Size = size;
				this.ViewModel.EndTransform();
				// Shows the view model's values again after EndTransform.
				this.ShowTransform();
			}
		}

		/// <summary>
		/// The layout's edges and centre and the other elements' edges and centres, each a guide
		/// for any edge or the centre of this element.
		/// </summary>
		private void SetSnapPoints()
		{
			var layout = this.ViewModel.Parent;
			// A width of 2.5 with a bleed of 0.125 gives guides at 0.125, 1.375 and 2.625 inches,
			// which become 12, 132 and 252 units.
			var xs = new List<double> { layout.Bleed.Width, layout.Bleed.Width + layout.Size.Width / 2, layout.Bleed.Width + layout.Size.Width };
			var ys = new List<double> { layout.Bleed.Height, layout.Bleed.Height + layout.Size.Height / 2, layout.Bleed.Height + layout.Size.Height };
			foreach ( var other in this._others() )
			{
				// The element's own edges are skipped, since it would otherwise snap to where it
				// already is.
				if ( other == this.ViewModel )
				{
					continue;
				}
				xs.AddRange( new double[] { 0, 0.5, 1 }.Select( part => layout.Bleed.Width + other.Origin.X + other.Size.Width * part ) );
				ys.AddRange( new double[] { 0, 0.5, 1 }.Select( part => layout.Bleed.Height + other.Origin.Y + other.Size.Height * part ) );
			}
			// Each guide position yields three points, one per alignment, so the layout alone
			// gives nine horizontal and nine vertical points.
			var horizontal = xs.SelectMany( x => new[] { HorizontalAlignment.Left, HorizontalAlignment.Center, HorizontalAlignment.Right }
				.Select( alignment => new HorizontalSnapPoint { Value = x * UnitsPerInch, Alignment = alignment } ) ).ToList();
			var vertical = ys.SelectMany( y => new[] { VerticalAlignment.Top, VerticalAlignment.Center, VerticalAlignment.Bottom }
				.Select( alignment => new VerticalSnapPoint { Value = y * UnitsPerInch, Alignment = alignment } ) ).ToList();
			this._reposition.HorizontalSnapPoints = horizontal;
			this._reposition.VerticalSnapPoints = vertical;
			this._resize.HorizontalSnapPoints = horizontal;
			this._resize.VerticalSnapPoints = vertical;
		}

		public void Dispose()
		{
			this._disposables.Dispose();
		}
	}
}
