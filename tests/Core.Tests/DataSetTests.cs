using System;
using System.IO;
using System.Linq;
using System.Reactive;
using Core.Documents;
using Core.Drawing;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using Xunit;

namespace Core.Tests
{
    public class DataSetTests : ServicesTest
    {
        [Fact]
        public void CardsAndFieldsAreEditedSavedAndReloaded()
        {
            var workspace = NewWorkspace("cards.dataset");
            var dataSet = (DataSetViewModel)workspace.Documents[0];
            Run(dataSet.AddField, ("Title", FieldType.Text));
            Run(dataSet.AddField, ("Art", FieldType.Image));
            Run(dataSet.AddField, ("Tint", FieldType.Color));
            Run(dataSet.AddField, ("Gone", FieldType.Text));
            Run(dataSet.AddCard);
            Run(dataSet.AddCard);
            Run(dataSet.RemoveField, "Gone");
            Run(dataSet.RemoveCard);

            var card = Assert.Single(dataSet.Cards);
            ((TextFieldViewModel)card.Fields[0]).Text = "Goblin";
            var art = (ImageFieldViewModel)card.Fields[1];
            // A file URI is accepted. It is stored as a path relative to the root and read back as
            // an absolute path, not a URI.
            art.ExternalValue = new Uri(Files.PathOf("art/goblin.png")).AbsoluteUri;
            ((ColorFieldViewModel)card.Fields[2]).Color = Color.FromArgb(255, 0, 128, 0);
            Assert.Equal("art/goblin.png", art.Path);
            Assert.Equal(Files.PathOf("art/goblin.png"), art.ExternalValue);
            // CardDatas gathers the cards of every data set in the workspace.
            Assert.Equal(new[] { card }, workspace.CardDatas);
            Run(workspace.Save);

            var reopened = Reopen();
            var reloaded = Assert.Single(((DataSetViewModel)reopened.Documents[0]).Cards);
            Assert.Equal("cards001", reloaded.Id);
            Assert.Equal(new[] { typeof(TextFieldViewModel), typeof(ImageFieldViewModel), typeof(ColorFieldViewModel) }, reloaded.Fields.Select(field => field.GetType()));
            // Colours are saved as ARGB hex: alpha 255, red 0, green 128 (0x80), blue 0 give
            // "#FF008000".
            Assert.Equal(new[] { "Goblin", "art/goblin.png", "#FF008000" }, reloaded.Data.Fields.Select(field => field.Value));
            Assert.Equal(new[] { reloaded }, reopened.CardDatas);

            reopened.SelectedDocument = reopened.Documents[0];
            // Closing the data set takes its cards out of the workspace list too.
            Run(reopened.RemoveSelectedDocument);
            Assert.Empty(reopened.CardDatas);
        }

        [Fact]
        public void EditingAFieldMarksTheDataSetDirty()
        {
            var workspace = NewWorkspace("cards.dataset");
            var dataSet = (DataSetViewModel)workspace.Documents[0];
            Run(dataSet.AddField, ("Title", FieldType.Text));
            Run(dataSet.AddCard);
            // Saving clears the dirty flag, so the flag checked below comes from the edit alone.
            Run(workspace.Save);

            ((TextFieldViewModel)dataSet.Cards[0].Fields[0]).Text = "Orc";

            Assert.True(dataSet.IsDirty);
        }
    }

    public class ImportTests : ServicesTest
    {
        readonly DataSetViewModel _dataSet;
        /// <summary>
        /// One slot holding the last import error message, overwritten by each error.
        /// </summary>
        readonly string[] _messages = new string[1];

        public ImportTests()
        {
            _dataSet = (DataSetViewModel)NewWorkspace("cards.dataset").Documents[0];
            // A header row and two rows. Only Colour and Art hold colour and image values.
            File.WriteAllText(Files.PathOf("sheet.csv"), "Name,Colour,Art,Code\nGoblin,#FF00FF00,goblin.png,G1\nOrc,#FFFF0000,orc.png,O1\n");
        }

        void Import(string file, Action<DataSetImporterViewModel> choose)
        {
            // ReactiveUI runs the newest handler first and stops at the first one that sets an
            // output, so an Import call within a test answers with its own handler.
            _dataSet.ImportData.RegisterHandler(context =>
            {
                context.Input.ImportError.RegisterHandler(error =>
                {
                    _messages[0] = error.Input;
                    error.SetOutput(Unit.Default);
                });
                Files.ChosenPath = file;
                context.Input.SelectFile.Execute().Subscribe();
                choose(context.Input);
                // True confirms the dialog once the file is chosen and the options are set.
                context.SetOutput(true);
            });
            Run(_dataSet.Import);
        }

        [Fact]
        public void CsvFileIsImportedWithGuessedTypesAndTheChosenIdColumn()
        {
            Import("sheet.csv", importer =>
            {
                // Types are guessed from the column values: "#FF00FF00" gives a colour,
                // "goblin.png" gives an image, and the rest give text.
                Assert.Equal(new[] { FieldType.Text, FieldType.Color, FieldType.Image, FieldType.Text }, importer.Headers.Select(header => header.FieldType));
                importer.Headers[0].Include = false;
                // An excluded column is no longer offered as an id column.
                Assert.Equal(new[] { "Colour", "Art", "Code" }, importer.ViableIdColumns);
                importer.IdColumn = "Code";
            });

            Assert.Equal(new[] { "G1", "O1" }, _dataSet.Cards.Select(card => card.Id));
            // The id column becomes the card id and is not kept as a field. The excluded Name
            // column is gone.
            Assert.Equal(new[] { "Colour", "Art" }, _dataSet.Cards[0].Fields.Select(field => field.FieldName));
            Assert.Equal(Color.FromArgb(255, 255, 0, 0), ((ColorFieldViewModel)_dataSet.Cards[1].Fields[0]).Color);
            Assert.Equal("orc.png", ((ImageFieldViewModel)_dataSet.Cards[1].Fields[1]).Path);
        }

        [Fact]
        public void WithoutHeadersEveryRowIsACardAndOverwriteReplacesTheCards()
        {
            Run(_dataSet.AddCard);
            Import("sheet.csv", importer =>
            {
                importer.UseFirstRowHeaders = false;
                importer.OverwriteExistingData = true;
                // With no header row, keys are numbered from Field0, and the header row itself
                // becomes a card, so three cards come from three lines.
                Assert.Equal(new[] { "Field0", "Field1", "Field2", "Field3" }, importer.Headers.Select(header => header.Key));
            });

            // Overwrite dropped the card added before the import; the new ids count from the file
            // name "sheet".
            Assert.Equal(new[] { "sheet001", "sheet002", "sheet003" }, _dataSet.Cards.Select(card => card.Id));
            Assert.Equal("Name", _dataSet.Cards[0].Data.Fields[0].Value);
        }

        [Fact]
        public void WithoutOverwriteTheImportedCardsJoinTheExistingOnes()
        {
            Run(_dataSet.AddField, ("Name", FieldType.Text));
            Run(_dataSet.AddCard);
            Import("sheet.csv", importer => { });

            Assert.Equal(new[] { "cards001", "sheet001", "sheet002" }, _dataSet.Cards.Select(card => card.Id));
            // The existing card ends with four fields: its own Name plus Colour, Art and Code from
            // the import.
            Assert.Equal(4, _dataSet.Cards[0].Fields.Count);
        }

        [Fact]
        public void FileOfAnExtensionNoImporterTakesOrThatCannotBeParsedIsRefusedWithAMessage()
        {
            File.WriteAllText(Files.PathOf("cards.txt"), "a,b");
            File.WriteAllText(Files.PathOf("short.csv"), "Name,Code\nGoblin\n");

            // These refusals go through ImportError, not the command, so Errors stays empty below.
            Import("cards.txt", importer => Assert.False(importer.CanImport));
            Assert.Contains(".txt", _messages[0]);
            Import("short.csv", importer => Assert.False(importer.CanImport));
            // A row with fewer cells than the header makes the file unparsable.
            Assert.StartsWith("short.csv cannot be imported", _messages[0]);

            Assert.Empty(_dataSet.Cards);
            Assert.Empty(Errors);
        }

        [Fact]
        public void CsvWithABadLaterRowIsReportedThroughTheCommandAndAddsNoCards()
        {
            // Only the second data row is short, so the file looks importable when chosen.
            File.WriteAllText(Files.PathOf("late.csv"), "Name,Code\nGoblin,1\nImp\n");

            Import("late.csv", importer => Assert.True(importer.CanImport));

            Assert.IsType<InvalidDataException>(Assert.Single(Errors));
            // The failure surfaces as the command's error, and no card from the good first row is
            // kept.
            Assert.Empty(_dataSet.Cards);
        }
    }

    public class ExportTests : ServicesTest
    {
        readonly View_Models.WorkspaceViewModel _workspace;
        readonly DataSetViewModel _dataSet;
        int _noLayout, _mismatch;

        public ExportTests()
        {
            _workspace = NewWorkspace("cards.dataset", "front.layout", "back.layout", "wide.layout");
            _dataSet = (DataSetViewModel)_workspace.Documents[0];
            ((LayoutViewModel)_workspace.Documents[3]).Size = new Size(5, 3.5f);
            Run(_dataSet.AddCard);
            Run(_dataSet.AddCard);
            _dataSet.GetOutputParams.RegisterHandler(context =>
            {
                _dataSet.OutputParams.Format = Image.Format.JPEG;
                _dataSet.OutputParams.FrontOrientation = OutputParams.Orientation.Rotation90;
                _dataSet.OutputParams.BackOrientation = OutputParams.GetFlippedOrientation(OutputParams.Orientation.Rotation90);
                // Answers true only when both sides are needed. With one layout chosen it answers
                // false, which cancels the export.
                context.SetOutput(context.Input == DataSetViewModel.RequiredOrientations.Both);
            });
            _dataSet.NoLayoutError.RegisterHandler(context => { _noLayout++; context.SetOutput(Unit.Default); });
            _dataSet.LayoutSizeMismatch.RegisterHandler(context => { _mismatch++; context.SetOutput(Unit.Default); });
        }

        /// <summary>
        /// Queues the answers to the front and back layout choices, in that order; null chooses
        /// none.
        /// </summary>
        void ChooseLayouts(int? front, int? back)
        {
            Files.SelectedDocuments.Enqueue(front.HasValue ? _workspace.Documents[front.Value] : null);
            Files.SelectedDocuments.Enqueue(back.HasValue ? _workspace.Documents[back.Value] : null);
        }

        [Fact]
        public void OneCardIsExportedToAFileWithItsFrontAndBack()
        {
            ChooseLayouts(1, 2);
            Files.ChosenPath = "out/goblin.jpg";
            _dataSet.SelectedCard = _dataSet.Cards[1];

            Run(_dataSet.ExportCard);

            // The back orientation is the flip of Rotation90, which the renderer records as
            // Rotation270.
            Assert.Equal(new[] { ("cards002", "front", OutputParams.Orientation.Rotation90), ("cards002", "back", OutputParams.Orientation.Rotation270) }, Renderer.Rendered);
            // The back is saved beside the front, with "_back" put before the extension.
            Assert.Equal(new[] { ("out/goblin.jpg", Image.Format.JPEG), ("out/goblin_back.jpg", Image.Format.JPEG) }, Files.Saved.Select(saved => (saved.Path, saved.Format)));
            Assert.Same(_workspace.Documents[1], _dataSet.FrontLayout);
        }

        [Fact]
        public void AllCardsAreExportedToAFolder()
        {
            ChooseLayouts(1, 2);
            Files.ChosenPath = "out";

            Run(_dataSet.ExportAll);

            // Each card is saved under its id, front then back, card by card.
            Assert.Equal(new[] { "out/cards001.jpg", "out/cards001_back.jpg", "out/cards002.jpg", "out/cards002_back.jpg" }, Files.Saved.Select(saved => saved.Path));
        }

        [Fact]
        public void CancelledOutputSettingsExportNothing()
        {
            // Only a back layout needs one orientation, so the handler answers false and nothing
            // is rendered.
            ChooseLayouts(null, 2);
            Files.ChosenPath = "out";

            Run(_dataSet.ExportAll);

            Assert.Empty(Renderer.Rendered);
        }

        [Fact]
        public void ExportWithNoLayoutOrLayoutsOfDifferentSizesIsRefused()
        {
            ChooseLayouts(null, null);
            Run(_dataSet.ExportAll);
            ChooseLayouts(1, 3);
            Run(_dataSet.ExportAll);

            // One refusal each: no layouts at all, then layout 1 against the 5 by 3.5 layout.
            Assert.Equal((1, 1), (_noLayout, _mismatch));
            Assert.Empty(Renderer.Rendered);
        }

        [Fact]
        public void ExportToAFileThatCannotBeWrittenIsReportedThroughTheCommand()
        {
            ChooseLayouts(1, 2);
            Files.ChosenPath = "out";
            Files.SaveError = new IOException("Could not find a part of the path");

            Run(_dataSet.ExportAll);

            // The very exception from the save reaches the command's errors.
            Assert.Same(Files.SaveError, Assert.Single(Errors));
        }
    }
}
