using System.IO;
using System.Linq;
using Core.Documents;
using Core.Text;
using Core.View_Models.Card_Preview;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using Xunit;

namespace Core.Tests
{
    /// <summary>
    /// Builds a layout with three elements, named Title, Art and Tint, and a data set with fields
    /// of the same names and matching types. It adds one card and makes a preview of that card in
    /// that layout.
    /// </summary>
    public class CardPreviewTests : ServicesTest
    {
        readonly View_Models.WorkspaceViewModel _workspace;
        readonly LayoutViewModel _layout;
        readonly DataSetViewModel _dataSet;
        readonly CardPreviewViewModel _preview;

        public CardPreviewTests()
        {
            _workspace = NewWorkspace("card.layout", "cards.dataset");
            _layout = (LayoutViewModel)_workspace.Documents[0];
            _dataSet = (DataSetViewModel)_workspace.Documents[1];
            // Elements and fields are added in the same order, so preview i starts bound to field
            // i; the index-based asserts below rely on this.
            foreach (var (type, field) in new[] { (typeof(TextElement), "Title"), (typeof(ImageElement), "Art"), (typeof(ColorElement), "Tint") })
            {
                Run(_layout.AddElement, type);
                _layout.Elements.Last().FieldName = field;
            }
            Run(_dataSet.AddField, ("Title", FieldType.Text));
            Run(_dataSet.AddField, ("Art", FieldType.Image));
            Run(_dataSet.AddField, ("Tint", FieldType.Color));
            Run(_dataSet.AddCard);
            _preview = new CardPreviewViewModel(_workspace) { LayoutViewModel = _layout, CardDataViewModel = _workspace.CardDatas[0] };
        }

        /// <summary>
        /// Gives the field each element preview shows, or null where no field matches.
        /// </summary>
        FieldViewModel[] Bound() => _preview.PreviewFields.Select(preview => preview.FieldViewModel).ToArray();

        [Fact]
        public void EachElementPreviewBindsTheFieldOfItsNameAndTypeAndFollowsChanges()
        {
            var fields = _workspace.CardDatas[0].Fields;
            Assert.Equal(fields, Bound());

            // "Art" exists, but it is an image field and element 0 is text, so a name match of
            // another type binds nothing.
            _layout.Elements[0].FieldName = "Art";
            Assert.Null(Bound()[0]);
            _layout.Elements[0].FieldName = "Name";
            Run(_dataSet.AddField, ("Name", FieldType.Text));
            // The field added after the element got its name is bound when it arrives; it lands at
            // index 3 of the live field list.
            Assert.Same(fields[3], Bound()[0]);

            Run(_dataSet.RemoveField, "Tint");
            Assert.Null(Bound()[2]);

            Run(_layout.AddElement, typeof(ImageElement));
            _layout.Elements[3].FieldName = "Art";
            Assert.Same(fields[1], Bound()[3]);
            // This preview belongs to the element removed below. Its subscriptions must be
            // dropped, so a later change to that element raises nothing on it.
            var removed = _preview.PreviewFields[1];
            var changed = new System.Collections.Generic.List<string>();
            removed.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            Run(_layout.RemoveElement, _layout.Elements[1]);
            Assert.Equal(new[] { _layout.Elements[0], _layout.Elements[1], _layout.Elements[2] }, _preview.PreviewFields.Select(preview => preview.ElementViewModel));
            // The removal itself may raise changes on the preview; only those after it count.
            changed.Clear();
            removed.ElementViewModel.FieldName = "Title";
            Assert.Empty(changed);
        }

        [Fact]
        public void TextMarkupBecomesTextFontSpansAndGlyphs()
        {
            // The card is detached while its text is set, so the tree checked below is the one
            // built when the card is attached.
            _preview.CardDataViewModel = null;
            ((TextFieldViewModel)_dataSet.Cards[0].Fields[0]).Text = "Deal <font name=\"Georgia\" size=\"0.2\" bold=\"true\" color=\"#FF0000\">3</font> <glyph name=\"fire\"/>";
            _preview.CardDataViewModel = _dataSet.Cards[0];

            var tree = ((TextFieldPreviewViewModel)_preview.PreviewFields[0]).ParseTree;

            // "Deal ", the font span, the space and the glyph give four nodes in markup order.
            Assert.Equal(new[] { typeof(TextNode), typeof(FontSpan), typeof(TextNode), typeof(GlyphNode) }, tree.Children.Select(node => node.GetType()));
            var span = (FontSpan)tree.Children[1];
            // Attributes left out of the tag stay null, as Italics does here.
            Assert.Equal(("Georgia", 0.2f, true, (bool?)null), (span.Font.Name, span.Font.Size.Value, span.Font.Bold.Value, span.Font.Italics));
            // A six-digit "#FF0000" gives opaque red, with alpha 255.
            Assert.Equal(Drawing.Color.FromArgb(255, 255, 0, 0), span.Color);
            Assert.Equal("3", ((TextNode)span.Children.Single()).Text);
            Assert.Equal("fire", ((GlyphNode)tree.Children[3]).Id);
        }

        [Fact]
        public void PreviewWithBleedIsResizedWhenTheBleedChanges()
        {
            _preview.IncludeBleed = true;
            var changed = new System.Collections.Generic.List<string>();
            _preview.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);

            // With IncludeBleed on, DisplaySize must follow FullSize and announce the change.
            _layout.Bleed = new Drawing.Size(0.125f, 0.25f);

            Assert.Contains(nameof(_preview.DisplaySize), changed);
            Assert.Equal(_layout.FullSize, _preview.DisplaySize);
        }

        [Fact]
        public void MalformedMarkupIsShownAsItsTextAndFontSizesOfZeroOrLessAreIgnored()
        {
            var tree = new Tree(_workspace);

            // An unclosed tag is kept as plain text in one node.
            tree.Parse("a <b");
            Assert.Equal("a <b", ((TextNode)tree.Children.Single()).Text);

            // Sizes of 0 and -1 are dropped to null, while the tag's other attributes, such as
            // bold, still apply.
            tree.Parse("<font size=\"0\">a</font><font size=\"-1\" bold=\"true\">b</font>");
            Assert.All(tree.Children, node => Assert.Null(((FontSpan)node).Font.Size));
            Assert.True(((FontSpan)tree.Children[1]).Font.Bold);
        }

        [Fact]
        public void ImagePreviewLoadsItsFieldImageAndDropsItWithNoCardOrRedrawsWithTheImageOfAnElementNeverBound()
        {
            // TestBitmap keeps the raw file bytes, so { 7 } shows that the image came from this
            // file.
            File.WriteAllBytes(Files.PathOf("goblin.png"), new byte[] { 7 });

            ((ImageFieldViewModel)_dataSet.Cards[0].Fields[1]).Path = "goblin.png";
            Assert.Equal(new byte[] { 7 }, ((TestBitmap)((ImageFieldPreviewViewModel)_preview.PreviewFields[1]).Image).Data);
            _preview.CardDataViewModel = null;
            Assert.Null(((ImageFieldPreviewViewModel)_preview.PreviewFields[1]).Image);

            // This element is added after the card is detached and is never bound. Its own Path
            // must still load an image and raise Image.
            Run(_layout.AddElement, typeof(ImageElement));
            var unbound = (ImageFieldPreviewViewModel)_preview.PreviewFields[3];
            var changed = new System.Collections.Generic.List<string>();
            unbound.PropertyChanged += (sender, args) => changed.Add(args.PropertyName);
            ((ImageElementViewModel)_layout.Elements[3]).Path = "goblin.png";
            Assert.Contains(nameof(unbound.Image), changed);
            Assert.Equal(new byte[] { 7 }, ((TestBitmap)unbound.Image).Data);
        }
    }
}
