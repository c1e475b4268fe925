using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Core.Documents;
using Core.Drawing;
using Core.View_Models.Layout.Commands;
using ReactiveUI;

namespace Core.View_Models.Layout
{
	/// <summary>
	/// Keeps the layout document's elements in step with Elements, in the same order, and keeps
	/// the undo history of its element changes.
	/// </summary>
	public class LayoutViewModel : BaseDocumentViewModel
	{
		private readonly Documents.Layout _layout;
		private readonly LinkedList<IUndoableCommand> _undoStack = new LinkedList<IUndoableCommand>();
		private readonly Stack<IUndoableCommand> _redoStack = new Stack<IUndoableCommand>();
		private readonly List<IDisposable> _disposables = new List<IDisposable>();

		public LayoutViewModel( WorkspaceViewModel workspace, string relativePath )
			: base( workspace, relativePath, typeof( Documents.Layout ) )
		{
			this._layout = (Documents.Layout)this.Document;

			this.Elements.AddRange( this._layout.Elements.Select( element => ElementFactory.CreateViewModel( element, this ) ) );
			this.Elements.ChangeTrackingEnabled = true;
			// Selection is editor state, not a change of the layout.
			this._disposables.Add( this.Elements.ItemChanged
				.Where( args => args.PropertyName != nameof( ElementViewModel.IsSelected ) )
				.Subscribe( _ => this.IsDirty = true ) );
			this._disposables.Add( this.Elements.Changed.Subscribe( this.ElementsChangedHandler ) );

			this.AddElement = ReactiveCommand.Create( ( Type elementType ) =>
				{
					var element = (Element)Activator.CreateInstance( elementType );
					element.Name = $"{elementType.Name} {this.Elements.Count + 1}";
					this.Elements.Add( ElementFactory.CreateViewModel( element, this ) );
				} );
			// With no element selected, the editor hands in null and nothing is removed.
			this.RemoveElement = ReactiveCommand.Create( ( ElementViewModel element ) =>
				{
					this.Elements.Remove( element );
					element?.Dispose();
				} );
			this.Undo = ReactiveCommand.Create( this.DoUndo, this.WhenAnyValue( vm => vm.CanUndo ) );
			this.Redo = ReactiveCommand.Create( this.DoRedo, this.WhenAnyValue( vm => vm.CanRedo ) );
		}

		public override Type DocType
		{
			get { return typeof( Documents.Layout ); }
		}

		public ReactiveList<ElementViewModel> Elements { get; } = new ReactiveList<ElementViewModel>();

		/// <summary>
		/// In inches; a change scales the elements with it.
		/// </summary>
		public Size Size
		{
			get { return this._layout.Size; }
			set
			{
				if ( value == this._layout.Size )
				{
					return;
				}

				this._layout.Size = value;
				this.IsDirty = true;
				this.RaisePropertyChanged();
				this.RaisePropertyChanged( nameof( this.FullSize ) );
			}
		}

		/// <summary>
		/// In inches on each side; a change keeps the elements within the bleed.
		/// </summary>
		public Size Bleed
		{
			get { return this._layout.Bleed; }
			set
			{
				if ( value == this._layout.Bleed )
				{
					return;
				}

				this._layout.Bleed = value;
				this.IsDirty = true;
				this.RaisePropertyChanged();
				this.RaisePropertyChanged( nameof( this.FullSize ) );
			}
		}

		public Size FullSize
		{
			get { return new Size( this.Size.Width + 2 * this.Bleed.Width, this.Size.Height + 2 * this.Bleed.Height ); }
		}

		/// <summary>
		/// How many changes can be undone; past it the oldest is dropped.
		/// </summary>
		public int UndoStackSize { get; set; } = 100;

		private bool _canUndo;

		public bool CanUndo
		{
			get { return this._canUndo; }
			private set { this.RaiseAndSetIfChanged( ref this._canUndo, value ); }
		}

		private bool _canRedo;

		public bool CanRedo
		{
			get { return this._canRedo; }
			private set { this.RaiseAndSetIfChanged( ref this._canRedo, value ); }
		}

		/// <summary>
		/// Adds a new element of the given Element type, with its type's defaults.
		/// </summary>
		public ReactiveCommand<Type, Unit> AddElement { get; }

		public ReactiveCommand<ElementViewModel, Unit> RemoveElement { get; }

		public ReactiveCommand<Unit, Unit> Undo { get; }

		public ReactiveCommand<Unit, Unit> Redo { get; }

		/// <summary>
		/// Records a change already made to an element; a new change drops whatever could be redone.
		/// </summary>
		public void AddNewCommand( IUndoableCommand command )
		{
			this._undoStack.AddLast( command );
			while ( this._undoStack.Count > this.UndoStackSize )
			{
				this._undoStack.RemoveFirst();
			}
			this._redoStack.Clear();
			this.IsDirty = true;
			this.UpdateUndoState();
		}

		private void DoUndo()
		{
			var command = this._undoStack.Last.Value;
			this._undoStack.RemoveLast();
			command.Undo();
			this._redoStack.Push( command );
			this.IsDirty = true;
			this.UpdateUndoState();
		}

		private void DoRedo()
		{
			var command = this._redoStack.Pop();
			command.Redo();
			this._undoStack.AddLast( command );
			this.IsDirty = true;
			this.UpdateUndoState();
		}

		private void UpdateUndoState()
		{
			this.CanUndo = this._undoStack.Count > 0;
			this.CanRedo = this._redoStack.Count > 0;
		}

		private void ElementsChangedHandler( NotifyCollectionChangedEventArgs args )
		{
			switch ( args.Action )
			{
				case NotifyCollectionChangedAction.Add:
					this._layout.Elements.InsertRange( args.NewStartingIndex, args.NewItems.Cast<ElementViewModel>().Select( vm => vm.Element ) );
					break;
				case NotifyCollectionChangedAction.Remove:
					this._layout.Elements.RemoveRange( args.OldStartingIndex, args.OldItems.Count );
					break;
				default:
					this._layout.Elements.Clear();
					this._layout.Elements.AddRange( this.Elements.Select( vm => vm.Element ) );
					break;
			}

			this.IsDirty = true;
		}

		protected override void DoDispose( bool finalize )
		{
			if ( this._isDisposed )
			{
				return;
			}

			this._isDisposed = true;

			this._disposables.ForEach( disposable => disposable.Dispose() );
			this.Elements.ToList().ForEach( element => element.Dispose() );
		}
	}
}
