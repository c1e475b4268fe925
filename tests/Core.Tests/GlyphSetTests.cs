using System.IO;
using System.Linq;
using System.Reactive;
using Core.Text;
using Core.View_Models.Glyph_Set;
using Xunit;

namespace Core.Tests
{
    public class GlyphSetTests : ServicesTest
    {
        string _nextId;
        int _duplicates;

        /// <summary>
        /// Answers every id prompt with _nextId and counts refused duplicate ids.
        /// </summary>
        GlyphSetViewModel Answering(GlyphSetViewModel glyphSet)
        {
            glyphSet.GetGlyphId.RegisterHandler(context => context.SetOutput(_nextId));
            glyphSet.DuplicateGlyphId.RegisterHandler(context =>
            {
                _duplicates++;
                context.SetOutput(Unit.Default);
            });
            return glyphSet;
        }

        [Fact]
        public void GlyphsAreAddedRenamedAndRemovedAndIdsStayUniqueAcrossTheWorkspace()
        {
            var workspace = NewWorkspace("a.glyphs", "b.glyphs");
            var first = Answering((GlyphSetViewModel)workspace.Documents[0]);
            var second = Answering((GlyphSetViewModel)workspace.Documents[1]);

            _nextId = "sword";
            Run(first.Add);
            // Ids are unique across the whole workspace, so the second set is refused "sword"
            // already held by the first.
            Run(second.Add);
            Assert.Equal(1, _duplicates);
            Assert.Empty(second.GlyphList);

            _nextId = "shield";
            Run(second.Add);
            _nextId = "sword";
            // Renaming to an id in use is refused as well, and the glyph keeps "shield".
            Run(second.Rename);
            Assert.Equal(2, _duplicates);
            _nextId = "axe";
            Run(second.Rename);
            Assert.Equal(new[] { "sword", "axe" }, workspace.Glyphs.Select(glyph => glyph.Id));

            Run(workspace.Save);
            // The reopened file holds the renamed id.
            Assert.Equal("axe", ((GlyphSetViewModel)Reopen().Documents[1]).GlyphList.Single().Id);

            Run(first.Remove);
            Assert.Empty(first.GlyphList);
            Assert.Equal(new[] { "axe" }, workspace.Glyphs.Select(glyph => glyph.Id));
        }

        [Fact]
        public void GlyphSetThatFailsToLoadIsReportedAndItsFinalizerRunsQuietly()
        {
            // The set is saved valid first, then its file is overwritten with broken JSON.
            Run(NewWorkspace("bad.glyphs").Save);
            File.WriteAllText(Files.PathOf("bad.glyphs"), "{ not json");

            Assert.Throws<Exceptions.FailedOperationException>(() => Reopen());
            // Forces the finalizer of the set that failed to load to run during this test. An
            // exception thrown from a finalizer ends the process.
            System.GC.Collect();
            System.GC.WaitForPendingFinalizers();
        }

        [Fact]
        public void GlyphImageLoadsFromItsPathUnderTheRootAndAMissingFileGivesNone()
        {
            Directory.CreateDirectory(Files.PathOf("art"));
            File.WriteAllBytes(Files.PathOf("art/star.png"), new byte[] { 1, 2, 3 });
            var glyph = new GlyphViewModel(new Documents.GlyphSet.Glyph { Id = "star", RelativePath = "art/star.png" }, Files.Root);

            Assert.Equal(new byte[] { 1, 2, 3 }, ((TestBitmap)glyph.Image).Data);

            // A path with no file behind it gives no image rather than an exception.
            glyph.Path = "art/missing.png";
            Assert.Null(glyph.Image);
        }

        [Fact]
        public void TextGlyphNodesFollowTheWorkspaceGlyphs()
        {
            var workspace = NewWorkspace("a.glyphs");
            var glyphSet = Answering((GlyphSetViewModel)workspace.Documents[0]);
            var tree = new Tree(workspace);
            tree.Parse("Deal <glyph name=\"fire\"/> damage");
            var node = Assert.Single(tree.Glyphs);
            // A glyph node parsed before its glyph exists stays unresolved until the glyph is
            // added.
            Assert.Null(node.GlyphViewModel);

            _nextId = "fire";
            Run(glyphSet.Add);
            Assert.Same(glyphSet.GlyphList[0], node.GlyphViewModel);

            Run(glyphSet.Remove);
            Assert.Null(node.GlyphViewModel);
        }
    }
}
