/*
 * Checks fixed rules against known inputs: parsing hex colours and their round trip through
 * ToString, guessing an imported field's type from a sample value, mapping file extensions to
 * document types and importers, and deciding which orientation counts as flipped. Each test gets
 * the registered test services and a fresh temporary folder from ServicesTest.
 */
using Core.Documents;
using Core.Drawing;
using Core.Util.Importers;
using Xunit;

namespace Core.Tests
{
    public class RulesTests : ServicesTest
    {
        /// <summary>
        /// The six-digit form has no alpha, so alpha is 255. In the eight-digit form alpha comes
        /// first, so "#80102030" gives 0x80 = 128, then 16, 32 and 48.
        /// </summary>
        [Theory]
        [InlineData("#102030", 255, 16, 32, 48)]
        [InlineData("#80102030", 128, 16, 32, 48)]
        public void ColorsAreReadFromHex(string text, byte a, byte r, byte g, byte b)
        {
            Assert.Equal(Color.FromArgb(a, r, g, b), Color.Parse(text));
            // Parsing the text that ToString produces must give back the same colour.
            Assert.Equal(Color.Parse(text), Color.Parse(Color.Parse(text).ToString()));
        }

        /// <summary>
        /// Null, empty text, a missing '#', too few digits and non-hex digits all parse as null.
        /// </summary>
        [Theory]
        [InlineData(null)]
        [InlineData("")]
        [InlineData("102030")]
        [InlineData("#1020")]
        [InlineData("#GG2030")]
        public void TextThatIsNoColorParsesAsNull(string text)
        {
            Assert.Null(Color.Parse(text));
        }

        /// <summary>
        /// Extension matching ignores case, so "a.PNG" is an image, and anything that is neither a
        /// colour nor an image becomes Text.
        /// </summary>
        [Theory]
        [InlineData("#FF0000", FieldType.Color)]
        [InlineData("art/a.PNG", FieldType.Image)]
        [InlineData("a.txt", FieldType.Text)]
        [InlineData("Goblin", FieldType.Text)]
        public void ImportedFieldTypesAreGuessedFromTheData(string data, FieldType type)
        {
            Assert.Equal(type, DataSetImportHelpers.GetFieldTypeFromData(data));
        }

        [Fact]
        public void DocumentTypesAndImportersComeFromTheExtensionInAnyCaseAndWorkspacesAreNotReferenced()
        {
            // A workspace file maps to no document type.
            Assert.Equal(typeof(GlyphSet), Util.File.GetDocumentTypeFromFilePath("a/b.GLYPHS"));
            Assert.NotNull(DataSetImportHelpers.GetImporterForExtension(".CSV"));
            Assert.Null(Util.File.GetDocumentTypeFromFilePath("a.workspace"));
            // Array equality is checked element by element, so the extensions must be lower-case
            // and in this order.
            Assert.Equal(new[] { ".bmp", ".jpg", ".png", ".tif" }, Util.File.SupportedImageExtensions);
        }

        [Fact]
        public void FlippedOrientationIsHalfATurnAway()
        {
            // Rotation180 flips back to NoRotation, and 270 against 90 counts as a flip. An
            // orientation is not flipped against itself.
            Assert.Equal(OutputParams.Orientation.NoRotation, OutputParams.GetFlippedOrientation(OutputParams.Orientation.Rotation180));
            Assert.True(new OutputParams().IsFlippedOrientation(OutputParams.Orientation.Rotation270, OutputParams.Orientation.Rotation90));
            Assert.False(new OutputParams().IsFlippedOrientation(OutputParams.Orientation.Rotation90, OutputParams.Orientation.Rotation90));
        }
    }
}
