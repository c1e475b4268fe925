/*
 * Defines the base view model for layout elements and the conversion between its corner flags and
 * the document's. Property setters write straight to the wrapped Element, skip values within a
 * 0.001 tolerance or otherwise equal, and, for name, field binding, corners and visibility, push
 * an undo command to the parent layout unless DoesGenerateCommands is false. Origin, Size and
 * Orientation push no command themselves; callers bracket a drag with BeginTransform and
 * EndTransform, which records one TransformElement if anything moved. Subscriptions to the
 * layout's Size and Bleed rescale and clamp the element and are released on disposal.
 */
using System;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Reactive.Linq;
using Core.Documents;
using Core.Drawing;
using Core.Util;
using Core.View_Models.Layout.Commands;
using ReactiveUI;
using Math = Core.Util.Math;


namespace Core.View_Models.Layout
{
	/// <summary>
	/// Translates corner flags one bit at a time between the view model enum and the document enum,
	/// so the numeric values of the two enums need not match.
	/// </summary>
	public static class RoundedCornerUtils
	{
		/// <summary>
		/// Only the four corner bits are carried over; for example TopLeft | BottomRight yields the
		/// model's TopLeft | BottomRight, and any other set bit is dropped.
		/// </summary>
		public static Element.RoundedCornersFlags ToModel( this ElementViewModel.RoundedCornersFlags flags )
		{
			Element.RoundedCornersFlags result = Element.RoundedCornersFlags.None;

			if ( ( flags & ElementViewModel.RoundedCornersFlags.TopLeft ) != 0 )
			{
				result |= Element.RoundedCornersFlags.TopLeft;
			}

			if ( ( flags & ElementViewModel.RoundedCornersFlags.TopRight ) != 0 )
			{
				result |= Element.RoundedCornersFlags.TopRight;
			}

			if ( ( flags & ElementViewModel.RoundedCornersFlags.BottomLeft ) != 0 )
			{
				result |= Element.RoundedCornersFlags.BottomLeft;
			}

			if ( ( flags & ElementViewModel.RoundedCornersFlags.BottomRight ) != 0 )
			{
				result |= Element.RoundedCornersFlags.BottomRight;
			}

			return result;
		}

		public static ElementViewModel.RoundedCornersFlags ToVm( this Element.RoundedCornersFlags flags )
		{
			ElementViewModel.RoundedCornersFlags result = ElementViewModel.RoundedCornersFlags.None;

			if ( ( flags & Element.RoundedCornersFlags.TopLeft ) != 0 )
			{
				result |= ElementViewModel.RoundedCornersFlags.TopLeft;
			}

			if ( ( flags & Element.RoundedCornersFlags.TopRight ) != 0 )
			{
				result |= ElementViewModel.RoundedCornersFlags.TopRight;
			}

			if ( ( flags & Element.RoundedCornersFlags.BottomLeft ) != 0 )
			{
				result |= ElementViewModel.RoundedCornersFlags.BottomLeft;
			}

			if ( ( flags & Element.RoundedCornersFlags.BottomRight ) != 0 )
			{
				result |= ElementViewModel.RoundedCornersFlags.BottomRight;
			}

			return result;
		}
	}

	public abstract class ElementViewModel : ReactiveObject, IDisposable
	{
		protected ElementViewModel( Element element, LayoutViewModel layoutVm )
		{
			if ( layoutVm == null )
			{
				throw new ArgumentNullException( "layoutVm" );
			}

			this.Parent = layoutVm;
			this.Element = element;

			// Buffer(2, 1) pairs each layout size with the one before it, so elements scale by the
			// ratio; a change from 100 to 150 wide gives xScale 1.5. An old width or height of
			// zero has no ratio, so that axis is left unscaled.
			this._disposables.Add(
				layoutVm.WhenAnyValue( layout => layout.Size ).Buffer( 2, 1 )
					.Select( sizes => new
					{
						oldSize = sizes[0],
						newSize = sizes[1],
					} )
					.Subscribe( change =>
						{
							float xScale = change.oldSize.Width != 0 ? change.newSize.Width / change.oldSize.Width : 1.0f;
							float yScale = change.oldSize.Height != 0 ? change.newSize.Height / change.oldSize.Height : 1.0f;

							this.ScaleData( xScale, yScale );
						} ) );

			this._disposables.Add(
				layoutVm.WhenAnyValue( layout => layout.Bleed )
					.Subscribe( bleed =>
						{
							// When the bleed changes, the origin is kept so the element stays
							// inside the layout grown by the bleed; with layout width 100, bleed 5
							// and element width 20, X is held between -5 and 85.
							this.Origin = new Point(
								Math.Clamp( this.Origin.X, -bleed.Width, this.Parent.Size.Width + bleed.Width - this.Size.Width ),
								Math.Clamp( this.Origin.Y, -bleed.Height, this.Parent.Size.Height + bleed.Height - this.Size.Height ) );
						} ) );
		}

		/// <summary>
		/// When false, setters change the model without adding undo commands, which lets commands
		/// replay values without recording themselves again.
		/// </summary>
		public bool DoesGenerateCommands { get; set; } = true;

		#region Element Accessors/Mutators

		public LayoutViewModel Parent { get; }

		public Guid Id
		{
			get { return this.Element.Id; }
		}

		public Point Origin
		{
			get { return this.Element.Origin; }
			set
			{
				// Each axis is compared with a 0.001 tolerance, so a move smaller than that on
				// both axes raises no notification.
				if ( Math.AreEquivalent( value.X, this.Element.Origin.X, 0.001f )
					&& Math.AreEquivalent( value.Y, this.Element.Origin.Y, 0.001f ) )
				{
					return;
				}

				this.Element.Origin = value;

				this.RaisePropertyChanged();
			}
		}

		public Size Size
		{
			get { return this.Element.Size; }
			set
			{
				if ( Math.AreEquivalent( value.Width, this.Element.Size.Width, 0.001f )
					&& Math.AreEquivalent( value.Height, this.Element.Size.Height, 0.001f ) )
				{
					return;
				}

				this.Element.Size = value;

				this.RaisePropertyChanged();
			}
		}

		public float Orientation
		{
			get { return this.Element.Orientation; }
			set
			{
				// Wraps the angle into the range 0 to 360: 370 becomes 10, -30 becomes 330, and
				// exactly 360 is kept as 360.
				while ( value > 360.0f )
				{
					value -= 360.0f;
				}
				while ( value < 0.0f )
				{
					value += 360.0f;
				}

				if ( Math.AreEquivalent( value, this.Element.Orientation, 0.001f ) )
				{
					return;
				}

				this.Element.Orientation = value;

				this.RaisePropertyChanged();
			}
		}

		public bool IsTransformPending
		{
			get { return this._pendingTransform != null; }
		}

		public float CornerRadius
		{
			get { return this.Element.CornerRadius; }
			set
			{
				// A negative radius throws before any command is recorded or the model is touched.
				if ( value < 0.0f )
				{
					throw new ArgumentOutOfRangeException( "value", "CornerRadius must be a non-negative value" );
				}

				if ( Math.AreEquivalent( value, this.Element.CornerRadius, 0.001f ) )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					// The command carries the new radius together with the current corner flags,
					// since both form one rounded-corner setting.
					this.Parent.AddNewCommand( new ChangeRoundedCorners( this, value, this.RoundedCorners ) );
				}

				this.Element.CornerRadius = value;
				this.RaisePropertyChanged();
			}
		}

		[Flags]
		public enum RoundedCornersFlags
		{
			None = 0,

			TopLeft = 1 << 0,

			TopRight = 1 << 1,

			BottomLeft = 1 << 2,

			BottomRight = 1 << 3,

			All = TopLeft | TopRight | BottomLeft | BottomRight,
		}

		public RoundedCornersFlags RoundedCorners
		{
			get { return RoundedCornerUtils.ToVm( this.Element.RoundedCorners ); }
			set
			{
				// Comparison happens in model flags, so only bits that survive conversion count as
				// a change.
				Element.RoundedCornersFlags modelValue = RoundedCornerUtils.ToModel( value );
				if ( this.Element.RoundedCorners == modelValue )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new ChangeRoundedCorners( this, this.CornerRadius, value ) );
				}

				this.Element.RoundedCorners = modelValue;
				this.RaisePropertyChanged();
			}
		}

		public string Name
		{
			get { return this.Element.Name; }
			set
			{
				// Null is rejected, while an empty name is accepted.
				if ( value == null )
				{
					throw new ArgumentNullException( "value" );
				}

				if ( value == this.Element.Name )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new ChangeName( this, value ) );
				}

				this.Element.Name = value;

				this.RaisePropertyChanged();
			}
		}

		public string FieldName
		{
			get { return this.Element.FieldName; }
			set
			{
				// Null and empty are treated as the same unbound state, so switching between them
				// records nothing.
				if ( value == this.Element.FieldName || ( string.IsNullOrEmpty( value ) && string.IsNullOrEmpty( this.Element.FieldName ) ) )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new ChangeFieldBinding( this, value ) );
				}

				this.Element.FieldName = value;

				this.RaisePropertyChanged();
				// IsBoundToField is computed from FieldName, so it has to be announced by hand
				// here.
				this.RaisePropertyChanged( "IsBoundToField" );
			}
		}

		public bool IsBoundToField
		{
			get { return !string.IsNullOrEmpty( this.FieldName ); }
		}

		#endregion

		#region Utility Methods

		/// <summary>
		/// Called on each layout resize with the width and height ratios; it multiplies origin and
		/// size by them through the setters, so no undo command is recorded.
		/// </summary>
		protected virtual void ScaleData( float xScale, float yScale )
		{
			this.Origin = new Point( this.Origin.X * xScale, this.Origin.Y * yScale );
			this.Size = new Size( this.Size.Width * xScale, this.Size.Height * yScale );
		}

		#endregion

		#region View-Model Accessors/Mutators

		private bool _selected;

		public bool IsSelected
		{
			get { return this._selected; }
			set { this.RaiseAndSetIfChanged( ref this._selected, value ); }
		}

		/// <summary>
		/// Editor visibility lives only in this view model, not in the document element, yet
		/// changes to it are still recorded as commands.
		/// </summary>
		private bool _isEditorVisible = true;

		public bool IsEditorVisible
		{
			get { return this._isEditorVisible; }
			set
			{
				if ( value == this._isEditorVisible )
				{
					return;
				}

				if ( this.DoesGenerateCommands )
				{
					this.Parent.AddNewCommand( new ChangeVisibility( this, value ) );
				}

				this._isEditorVisible = value;

				this.RaisePropertyChanged();
			}
		}

		public Element Element { get; }

		public Type ElementType { get { return this.Element.GetType(); } }

		#endregion

		#region Change Commands

		private TransformElement _pendingTransform;

		/// <summary>
		/// The TransformElement created here captures the starting size, origin and orientation;
		/// calls must alternate with EndTransform or an InvalidOperationException is thrown.
		/// </summary>
		public void BeginTransform()
		{
			if ( this._pendingTransform != null )
			{
				throw new InvalidOperationException( "Must end the current pending transform before beginning a new one" );
			}

			this._pendingTransform = new TransformElement( this );
		}

		public void EndTransform()
		{
			if ( this._pendingTransform == null )
			{
				throw new InvalidOperationException( "No pending transform to end" );
			}

			// Size and origin use exact comparison and orientation a 0.001 tolerance; if none
			// changed, no command is added.
			if ( this.Size != this._pendingTransform.OriginalSize ||
				this.Origin != this._pendingTransform.OriginalOrigin ||
				!Math.AreEquivalent( this.Orientation, this._pendingTransform.OriginalOrientation, 0.001f ) )
			{
				this._pendingTransform.SetFinalTransform( this.Size, this.Origin, this.Orientation );

				this.Parent.AddNewCommand( this._pendingTransform );
			}

			// Cleared in every case so a new transform can begin.
			this._pendingTransform = null;
		}

		#endregion

		#region Dispose

		/// <summary>
		/// Holds the layout subscriptions made in the constructor; subclasses may add their own.
		/// </summary>
		protected readonly List<IDisposable> _disposables = new List<IDisposable>();


		protected bool _disposed;

		/// <summary>
		/// The finalizer passes true so DoDispose can tell it is running from finalization.
		/// </summary>
		~ElementViewModel()
		{
			this.DoDispose( true );
		}

		/// <summary>
		/// Disposes and clears every subscription, so a second call finds an empty list.
		/// </summary>
		protected virtual void DoDispose( bool finalize )
		{
			this._disposables.ForEach( a => a.Dispose() );
			this._disposables.Clear();

			this._disposed = true;
		}

		public void Dispose()
		{
			this.DoDispose( false );
		}
		#endregion
	}
}
