/*
 * Wraps a loaded glyph set document in a view model that keeps three lists in step: GlyphList of
 * view models, the document's own Glyphs list, and the workspace-wide Glyphs collection. The
 * constructor turns on item change tracking, casts the document, builds the view models in
 * InitializeData and then creates the commands. After loading, the CollectionChanged handler
 * mirrors every add, remove and replace into the other two lists. Add and Rename ask for an id
 * through the GetGlyphId interaction and reject any id already used anywhere in the workspace by
 * raising DuplicateGlyphId. Disposal takes this set's glyphs back out of the workspace.
 */
using System;
using System.Collections.Specialized;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;
using Core.Documents;
using Core.Util;
using ReactiveUI;

namespace Core.View_Models.Glyph_Set
{
	public class GlyphSetViewModel : BaseDocumentViewModel
	{
		public GlyphSetViewModel(
			WorkspaceViewModel workspaceViewModel,
			string relativePath)
			: base(workspaceViewModel, relativePath, typeof( Documents.GlyphSet ))
		{
			// With change tracking on, property changes inside any glyph view model surface
			// through ItemChanged, so editing a glyph's Id or Path marks the document dirty.
			this.GlyphList.ChangeTrackingEnabled = true;
			this.GlyphList.ItemChanged.Subscribe(_ => IsDirty = true);

			this._glyphSet = (Documents.GlyphSet)this.Document;
			InitializeData();
			CreateCommands();
		}

		private readonly Documents.GlyphSet _glyphSet;

		public override Type DocType
		{
			get { return typeof( Documents.GlyphSet ); }
		}

		private GlyphViewModel _selectedGlyph;

		public GlyphViewModel SelectedGlyph
		{
			get { return this._selectedGlyph; }
			set { this.RaiseAndSetIfChanged( ref this._selectedGlyph, value ); }
		}

		public ReactiveList<GlyphViewModel> GlyphList { get; } = new ReactiveList<GlyphViewModel>();

		public ReactiveCommand<Unit, Unit> Add { get; protected set; }

		public ReactiveCommand<Unit, Unit> Remove { get; protected set; }

		public ReactiveCommand<Unit, Unit> Rename { get; protected set; }

		private IDisposable _glyphListDisposable;

		/// <summary>
		/// The initial glyphs are pushed into the workspace directly here because the
		/// CollectionChanged handler that normally does this is only attached after the load.
		/// </summary>
		private void InitializeData()
		{
			using (this.GlyphList.SuppressChangeNotifications())
			{
				this.GlyphList.AddRange(
					this._glyphSet.Glyphs.Select( glyph => new GlyphViewModel( glyph, this.Workspace.RootPath ) ) );

				this.Workspace.Glyphs.AddRange( this.GlyphList );
			}
			this._glyphListDisposable = this.GlyphList.ItemChanged.Subscribe( _ => IsDirty = true );
			this.GlyphList.CollectionChanged += ( sender, args ) =>
				{
					switch (args.Action)
					{
						case NotifyCollectionChangedAction.Add:

							for ( int i = 0; i < args.NewItems.Count; ++i )
							{
								GlyphViewModel vm = args.NewItems[i] as GlyphViewModel;

								this.Workspace.Glyphs.Add( vm );

								// Inserting at NewStartingIndex + i keeps the document's order
								// equal to GlyphList's; adding one glyph to a list of three gives
								// NewStartingIndex 3, so it lands at document index 3.
								this._glyphSet.Glyphs.Insert( args.NewStartingIndex + i, vm.Glyph );
							}

							break;

						case NotifyCollectionChangedAction.Remove:
							// Removal goes by reference, so each old view model's Glyph object is
							// taken out of the document wherever it sits.
							args.OldItems.Cast<GlyphViewModel>().ForEach( oldGlyph =>
								{
									this.Workspace.Glyphs.Remove( oldGlyph );

									this._glyphSet.Glyphs.Remove( oldGlyph.Glyph );
								} );
							break;

						// A replace is handled as a removal of the old items followed by an insert
						// of the new ones at the replaced position.
						case NotifyCollectionChangedAction.Replace:
							args.OldItems.Cast<GlyphViewModel>().ForEach( oldGlyph =>
								{
									this.Workspace.Glyphs.Remove( oldGlyph );

									this._glyphSet.Glyphs.Remove( oldGlyph.Glyph );
								} );

							for ( int i = 0; i < args.NewItems.Count; ++i )
							{
								GlyphViewModel vm = args.NewItems[i] as GlyphViewModel;

								this.Workspace.Glyphs.Add( vm );

								this._glyphSet.Glyphs.Insert( args.NewStartingIndex + i, vm.Glyph );
							}

							break;

						// Move and Reset are not mirrored into the document or workspace, but they
						// still reach the IsDirty line below.
						default:

							break;
					}

					IsDirty = true;
				};
		}

		private void DoAdd()
		{
			// A null or empty answer from GetGlyphId is treated as a cancel and nothing is added.
			this.GetGlyphId.Handle( Unit.Default )
				.Subscribe( glyphId =>
					{
						if ( !string.IsNullOrEmpty( glyphId ) )
						{
							// The duplicate check spans every glyph in the workspace, not only
							// this set, so ids stay unique across all open glyph sets.
							if ( this.Workspace.Glyphs.Any( glyph => glyph.Id == glyphId ) )
							{
								this.DuplicateGlyphId.Handle( Unit.Default ).Subscribe();
							}
							else
							{
								var newGlyph = new GlyphViewModel( new GlyphSet.Glyph { Id = glyphId },
									this.Workspace.RootPath );
								// Adding to GlyphList fires the CollectionChanged handler, which
								// also registers the glyph with the workspace and the document.
								this.GlyphList.Add( newGlyph );
								this.SelectedGlyph = newGlyph;
							}
						}
					} );
		}

		private void DoRemove()
		{
			// Removing from GlyphList fires the handler that drops the glyph from the workspace
			// and the document; the command is only enabled while a glyph is selected.
			this.GlyphList.Remove( this.SelectedGlyph );
		}

		private void DoRename()
		{
			this.GetGlyphId.Handle( Unit.Default )
				.Subscribe( glyphId =>
					{
						if ( !string.IsNullOrEmpty( glyphId ) )
						{
							// The selected glyph itself is excluded, so confirming its current id
							// is accepted rather than reported as a duplicate.
							if ( this.Workspace.Glyphs.Any( glyph => glyph.Id == glyphId && !ReferenceEquals( glyph, this.SelectedGlyph ) ) )
							{
								this.DuplicateGlyphId.Handle( Unit.Default ).Subscribe();
							}
							else
							{
								this.SelectedGlyph.Id = glyphId;
							}
						}
					} );
		}

		private void CreateCommands()
		{
			this.Add = ReactiveCommand.Create( this.DoAdd );
			// Remove and Rename share the same guard: they can execute only while SelectedGlyph is
			// not null.
			this.Remove = ReactiveCommand.Create( this.DoRemove,
				this.WhenAnyValue( vm => vm.SelectedGlyph ).Select( glyph => glyph != null ) );
			this.Rename = ReactiveCommand.Create( this.DoRename,
				this.WhenAnyValue( vm => vm.SelectedGlyph ).Select( glyph => glyph != null ) );
		}

		protected override void DoDispose( bool finalize )
		{
			if ( this._isDisposed )
			{
				return;
			}

			this._isDisposed = true;

			// This set's glyph view models are taken out of the shared workspace collection so
			// other documents no longer see their ids.
			this.Workspace.Glyphs.RemoveAll( this.GlyphList );

			// Null when the document failed to load and the constructor stopped early.
			this._glyphListDisposable?.Dispose();
		}

		/// <summary>
		/// The view answers GetGlyphId with the entered id and shows DuplicateGlyphId when an id
		/// clash is found.
		/// </summary>
		public Interaction<Unit, string> GetGlyphId { get; } = new Interaction<Unit, string>();
		public Interaction<Unit, Unit> DuplicateGlyphId { get; } = new Interaction<Unit, Unit>();

	}
}
