/*
 * Keeps a data set document, its card view models and the workspace's CardDatas in step: adding or
 * removing a card changes the stored list, Cards and CardDatas together and marks the document
 * dirty. A field is added to every card at once, its type kept in FieldTypes. Import shows a
 * DataSetImporterViewModel through ImportData and adds what it loads; exports ask for layouts and
 * settings, then pass each face to the registered ICardRenderer and IFileSystem. Disposal takes
 * this set's cards back out of CardDatas.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reactive;
using System.Reactive.Linq;

using Core.Documents;
using Core.Drawing;
using Core.Util;
using Core.View_Models.Layout;

using ReactiveUI;

using Splat;

namespace Core.View_Models.Data_Set {
    /// <summary>
    /// A data set: its cards, each with a value for every field of the set, kept in step with the
    /// document and listed in the workspace's CardDatas while the set is loaded.
    /// </summary>
    public class DataSetViewModel : BaseDocumentViewModel {
        /// <summary>
        /// Which faces of the cards an export draws.
        /// </summary>
        public enum RequiredOrientations {
            FrontOnly,
            BackOnly,
            Both
        }

        private readonly DataSet _dataSet;
        private CardDataViewModel _selectedCard;
        private LayoutViewModel _frontLayout;

        public DataSetViewModel( WorkspaceViewModel workspace, string relativePath )
            : base( workspace, relativePath, typeof( DataSet ) ) {
            // The base class loads the document, and the cast holds because DataSet is the type
            // passed to it.
            _dataSet = (DataSet)Document;

            Cards.AddRange( _dataSet.Cards.Select( CreateCard ) );
            // The workspace list holds these same view model objects, which DoDispose removes
            // again.
            Workspace.CardDatas.AddRange( Cards );
            Cards.ChangeTrackingEnabled = true;
            // Each card raises a change of Fields when any field changes, so any field edit marks
            // the set dirty.
            Cards.ItemChanged.Subscribe( _ => IsDirty = true );

            // RemoveCard and ExportCard act on SelectedCard, so they are enabled only while a card
            // is selected.
            var hasSelection = this.WhenAnyValue( vm => vm.SelectedCard ).Select( card => card != null );
            AddCard = ReactiveCommand.Create( DoAddCard );
            RemoveCard = ReactiveCommand.Create( DoRemoveCard, hasSelection );
            AddField = ReactiveCommand.Create( ( (string Key, FieldType Type) field ) => DoAddField( field.Key, field.Type ) );
            RemoveField = ReactiveCommand.Create( ( string key ) => DoRemoveField( key ) );
            Import = ReactiveCommand.CreateFromObservable( DoImport );
            ExportCard = ReactiveCommand.CreateFromObservable( () => DoExport( false ), hasSelection );
            ExportAll = ReactiveCommand.CreateFromObservable( () => DoExport( true ) );
        }

        public override Type DocType => typeof( DataSet );

        public ReactiveList<CardDataViewModel> Cards { get; } = new ReactiveList<CardDataViewModel>();

        public CardDataViewModel SelectedCard {
            get { return _selectedCard; }
            set { this.RaiseAndSetIfChanged( ref _selectedCard, value ); }
        }

        /// <summary>
        /// The layout the cards are previewed with: the front layout of the last export, or one
        /// chosen for the preview.
        /// </summary>
        public LayoutViewModel FrontLayout {
            get { return _frontLayout; }
            set { this.RaiseAndSetIfChanged( ref _frontLayout, value ); }
        }

        /// <summary>
        /// The settings of the exports, kept from one to the next.
        /// </summary>
        public OutputParams OutputParams { get; } = new OutputParams();

        public ReactiveCommand<Unit, Unit> AddCard { get; }

        public ReactiveCommand<Unit, Unit> RemoveCard { get; }

        /// <summary>
        /// Adds a field to every card; a key the set has already is ignored.
        /// </summary>
        public ReactiveCommand<(string Key, FieldType Type), Unit> AddField { get; }

        public ReactiveCommand<string, Unit> RemoveField { get; }

        public ReactiveCommand<Unit, Unit> Import { get; }

        public ReactiveCommand<Unit, Unit> ExportCard { get; }

        public ReactiveCommand<Unit, Unit> ExportAll { get; }

        /// <summary>
        /// Shows the import choices; true to import.
        /// </summary>
        public Interaction<DataSetImporterViewModel, bool> ImportData { get; } = new Interaction<DataSetImporterViewModel, bool>();

        /// <summary>
        /// Shows OutputParams for the faces to export; true to export.
        /// </summary>
        public Interaction<RequiredOrientations, bool> GetOutputParams { get; } = new Interaction<RequiredOrientations, bool>();

        public Interaction<Unit, Unit> NoLayoutError { get; } = new Interaction<Unit, Unit>();

        public Interaction<Unit, Unit> LayoutSizeMismatch { get; } = new Interaction<Unit, Unit>();

        private CardDataViewModel CreateCard( CardData data ) => new CardDataViewModel( data, _dataSet.FieldTypes, Workspace.RootPath );

        private void AddCards( IEnumerable<CardData> cards ) {
            foreach ( var data in cards ) {
                // Adds an empty field for each key of the set that the card lacks, so every card
                // has all the set's fields; every field the card brings must also have its key in
                // FieldTypes, or CreateCard throws on the lookup.
                foreach ( var key in _dataSet.FieldTypes.Keys.Where( key => data.Fields.All( field => field.Key != key ) ) ) {
                    data.Fields.Add( new CardField { Key = key } );
                }
                var card = CreateCard( data );
                _dataSet.Cards.Add( data );
                Cards.Add( card );
                Workspace.CardDatas.Add( card );
            }
            IsDirty = true;
        }

        private void DoAddCard() {
            // Ids are the set's name with a three-digit number, starting at the card count plus
            // one and stepping past ids in use; with three cards in a set named Monsters, it tries
            // Monsters004, then Monsters005 if that exists.
            var index = Cards.Count + 1;
            while ( Cards.Any( card => card.Id == $"{DisplayName}{index:D3}" ) ) {
                index++;
            }
            AddCards( new[] { new CardData { Id = $"{DisplayName}{index:D3}" } } );
            // AddCards appends, so the new card is the last one.
            SelectedCard = Cards.Last();
        }

        private void DoRemoveCard() {
            var card = SelectedCard;
            // Cleared before removal so the selection never refers to a card no longer in Cards.
            SelectedCard = null;
            _dataSet.Cards.Remove( card.Data );
            Cards.Remove( card );
            Workspace.CardDatas.Remove( card );
            IsDirty = true;
        }

        private void DoAddField( string key, FieldType type ) {
            // An empty or existing key changes nothing, so a field already in the set keeps its
            // type and values.
            if ( string.IsNullOrEmpty( key ) || _dataSet.FieldTypes.ContainsKey( key ) ) {
                return;
            }
            _dataSet.FieldTypes.Add( key, type );
            Cards.ForEach( card => card.AddField( new CardField { Key = key }, type ) );
            IsDirty = true;
        }

        private void DoRemoveField( string key ) {
            // A key the set lacks removes nothing but still marks the set dirty.
            _dataSet.FieldTypes.Remove( key );
            Cards.ForEach( card => card.RemoveField( key ) );
            IsDirty = true;
        }

        private IObservable<Unit> DoImport() {
            var importer = new DataSetImporterViewModel( Workspace.RootPath );
            // The answer counts only if the importer still has something to import; Finally
            // disposes the importer, and its file importer, once the interaction ends or fails.
            return ImportData.Handle( importer ).Select( confirmed => {
                if ( confirmed && importer.CanImport ) {
                    ImportCards( importer );
                }
                return Unit.Default;
            } ).Finally( importer.Dispose );
        }

        private void ImportCards( DataSetImporterViewModel importer ) {
            var cards = importer.LoadCards();
            if ( importer.OverwriteExistingData ) {
                // Removes over a copy of Cards through DoRemoveCard, so the stored list and
                // CardDatas lose each card too and SelectedCard ends null.
                foreach ( var card in Cards.ToList() ) {
                    SelectedCard = card;
                    DoRemoveCard();
                }
            }
            // The id column gives card ids rather than a field, so it gets none; an included
            // column whose key the set already has keeps its earlier type.
            foreach ( var header in importer.Headers.Where( header => header.Include && !header.IsId ) ) {
                DoAddField( header.Key, header.FieldType );
            }
            // Fields come before the cards so each imported card finds its fields' types in
            // FieldTypes.
            AddCards( cards );
            this.Log().Info( "Imported {0} cards into {1}", cards.Count, RelativePath );
        }

        /// <summary>
        /// Asks for the front and back layouts, then the output settings, and saves each card's
        /// faces; with both faces, the back goes beside the front with "_back" added to its name.
        /// </summary>
        private IObservable<Unit> DoExport( bool allCards ) {
            var fileSystem = Locator.Current.GetService<IFileSystem>();
            var layouts = Workspace.Layouts.Cast<BaseDocumentViewModel>().ToList();
            var front = fileSystem.SelectDocument( layouts, "Select the front layout" ) as LayoutViewModel;
            var back = fileSystem.SelectDocument( layouts, "Select the back layout" ) as LayoutViewModel;
            // Either layout dialog may be cancelled; only with neither layout is the export
            // refused.
            if ( front == null && back == null ) {
                return NoLayoutError.Handle( Unit.Default );
            }
            // Both faces of one card must have the same size.
            if ( front != null && back != null && front.Size != back.Size ) {
                return LayoutSizeMismatch.Handle( Unit.Default );
            }
            // A cancelled front choice keeps the earlier preview layout.
            FrontLayout = front ?? FrontLayout;

            // Tells the settings dialog which faces' orientations it must ask for.
            var orientations = front == null ? RequiredOrientations.BackOnly : back == null ? RequiredOrientations.FrontOnly : RequiredOrientations.Both;
            // A declined settings dialog lets no value through, so nothing is exported.
            return GetOutputParams.Handle( orientations ).Where( confirmed => confirmed ).Select( _ => {
                string path;
                if ( !allCards ) {
                    if ( fileSystem.GetOutputImage( Workspace.RootPath, SelectedCard.Id, OutputParams.Format, out path ) ) {
                        ExportFaces( SelectedCard, front, back, path );
                    }
                } else if ( fileSystem.GetDirectory( Workspace.RootPath, out path ) ) {
                    var extension = Image.GetExtension( OutputParams.Format );
                    // Each card is written into the chosen folder as its id plus the format's
                    // extension, so a card Dragon exported as PNG becomes Dragon.png; cards
                    // sharing an id write to the same file.
                    Cards.ForEach( card => ExportFaces( card, front, back, Util.File.GetFullPath( path, card.Id + extension ) ) );
                }
                return Unit.Default;
            } );
        }

        private void ExportFaces( CardDataViewModel card, LayoutViewModel front, LayoutViewModel back, string path ) {
            if ( front != null ) {
                ExportFace( card, front, true, path );
            }
            if ( back != null ) {
                // With both faces the back takes the front's path with "_back" before the
                // extension, so Dragon.png gives Dragon_back.png; a back exported alone takes the
                // path itself.
                ExportFace( card, back, false, front == null ? path : Path.ChangeExtension( path, null ) + "_back" + Path.GetExtension( path ) );
            }
        }

        private void ExportFace( CardDataViewModel card, LayoutViewModel layout, bool isFront, string path ) {
            var image = Locator.Current.GetService<ICardRenderer>().RenderCard( card, layout, OutputParams, isFront );
            // A face that fails to draw or save is only logged, so the export goes on with the
            // remaining faces and cards.
            if ( image == null || !Locator.Current.GetService<IFileSystem>().SaveImageToFile( path, OutputParams.Format, image ) ) {
                this.Log().Error( "Failed to export card {0} with layout {1} to {2}", card.Id, layout.DisplayName, path );
            }
        }

        protected override void DoDispose( bool finalize ) {
            // Later calls do nothing, so the cards leave CardDatas only once.
            if ( _isDisposed ) {
                return;
            }
            _isDisposed = true;
            Workspace.CardDatas.RemoveAll( Cards );
        }
    }
}
