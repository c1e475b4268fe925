using System.Linq;
using Core.Documents;
using Core.Drawing;
using Core.View_Models.Layout;
using Xunit;

namespace Core.Tests
{
    public class LayoutTests : ServicesTest
    {
        LayoutViewModel NewLayout(out View_Models.WorkspaceViewModel workspace)
        {
            workspace = NewWorkspace("card.layout");
            return (LayoutViewModel)workspace.Documents[0];
        }

        LayoutViewModel Reloaded() => (LayoutViewModel)Reopen().Documents[0];

        [Fact]
        public void ElementsAreAddedRemovedAndReorderedAndTheOrderIsSaved()
        {
            var layout = NewLayout(out var workspace);
            Run(layout.AddElement, typeof(TextElement));
            Run(layout.AddElement, typeof(ImageElement));
            Run(layout.AddElement, typeof(ColorElement));
            // Removing the image element leaves Text, Color.
            Run(layout.RemoveElement, layout.Elements[1]);

            // As the editor's drag reorder moves an item of the list.
            var moved = layout.Elements[1];
            // The list is edited directly, not through a command; the saved order must follow it,
            // giving Color, Text.
            layout.Elements.RemoveAt(1);
            layout.Elements.Insert(0, moved);
            Run(workspace.Save);

            Assert.Equal(new[] { typeof(ColorElementViewModel), typeof(TextElementViewModel) }, Reloaded().Elements.Select(element => element.GetType()));
        }

        [Fact]
        public void EveryElementChangeIsUndoneAndRedone()
        {
            var layout = NewLayout(out _);
            Run(layout.AddElement, typeof(TextElement));
            Run(layout.AddElement, typeof(ImageElement));
            Run(layout.AddElement, typeof(ColorElement));
            var text = (TextElementViewModel)layout.Elements[0];
            var image = (ImageElementViewModel)layout.Elements[1];
            var color = (ColorElementViewModel)layout.Elements[2];
            // Serialized elements capture every saved property at once for the before and after
            // comparisons.
            var before = layout.Elements.Select(element => Newtonsoft.Json.JsonConvert.SerializeObject(element.Element)).ToList();

            text.Name = "Title";
            text.FieldName = "title";
            text.IsEditorVisible = false;
            text.CornerRadius = 0.1f;
            text.RoundedCorners = ElementViewModel.RoundedCornersFlags.TopLeft;
            text.Text = "Hello";
            text.Font = new Font("Arial", 0.2f);
            text.Color = Color.FromArgb(255, 200, 0, 0);
            text.HorizontalAlignment = HorizontalAlignment.Right;
            text.VerticalAlignment = VerticalAlignment.Bottom;
            image.Path = "art.png";
            image.Stretch = true;
            image.HorizontalAlignment = HorizontalAlignment.Center;
            color.Color = Color.FromArgb(255, 0, 0, 255);
            // Origin, Size and Orientation are grouped into one transform between Begin and End.
            color.BeginTransform();
            color.Origin = new Point(0.5f, 0.5f);
            color.Size = new Size(0.5f, 0.25f);
            color.Orientation = 90;
            color.EndTransform();
            var after = layout.Elements.Select(element => Newtonsoft.Json.JsonConvert.SerializeObject(element.Element)).ToList();

            while (layout.CanUndo)
            {
                Run(layout.Undo);
            }
            Assert.Equal(before, layout.Elements.Select(element => Newtonsoft.Json.JsonConvert.SerializeObject(element.Element)));
            // The editor-visibility change is undone as well.
            Assert.True(text.IsEditorVisible);

            while (layout.CanRedo)
            {
                Run(layout.Redo);
            }
            Assert.Equal(after, layout.Elements.Select(element => Newtonsoft.Json.JsonConvert.SerializeObject(element.Element)));
        }

        [Fact]
        public void PastTheUndoStackSizeTheOldestChangeIsDropped()
        {
            var layout = NewLayout(out _);
            Run(layout.AddElement, typeof(ColorElement));
            // Only the last two changes are kept. The add and the change to "a" fall off, so
            // undoing c and b stops at "a".
            layout.UndoStackSize = 2;
            var element = layout.Elements[0];

            element.Name = "a";
            element.Name = "b";
            element.Name = "c";
            Run(layout.Undo);
            Run(layout.Undo);

            Assert.False(layout.CanUndo);
            Assert.Equal("a", element.Name);
        }

        [Fact]
        public void TransformThatChangesNothingIsNotRecordedAndOnlyOneMayBePending()
        {
            var layout = NewLayout(out _);
            Run(layout.AddElement, typeof(ColorElement));
            var element = layout.Elements[0];

            element.BeginTransform();
            // A second transform cannot begin while one is pending.
            Assert.Throws<System.InvalidOperationException>(() => element.BeginTransform());
            element.EndTransform();

            // Ending a transform that changed nothing records no undo step.
            Assert.False(layout.CanUndo);
            // Ending with no transform pending throws.
            Assert.Throws<System.InvalidOperationException>(() => element.EndTransform());
        }

        [Fact]
        public void ResizingTheLayoutScalesItsElementsAndBleedKeepsThemWithin()
        {
            var layout = NewLayout(out _);
            layout.Size = new Size(2, 4);
            Run(layout.AddElement, typeof(ColorElement));
            var element = layout.Elements[0];
            element.Origin = new Point(1, 1);

            // Resizing from 2 by 4 to 4 by 2 scales x by 2 and y by 0.5. Origin (1,1) becomes
            // (2,0.5), and the default size becomes (2,0.5).
            layout.Size = new Size(4, 2);
            Assert.Equal(new Point(2, 0.5f), element.Origin);
            Assert.Equal(new Size(2, 0.5f), element.Size);
            Assert.Equal(new Size(4, 2), layout.FullSize);

            element.Origin = new Point(-1, 3);
            // Bleed of 0.25 lets elements reach 0.25 past each edge. x is clamped to -0.25, and y
            // to 2 - 0.5 + 0.25 = 1.75. FullSize is 4 + 0.5 by 2 + 0.5.
            layout.Bleed = new Size(0.25f, 0.25f);
            Assert.Equal(new Point(-0.25f, 1.75f), element.Origin);
            Assert.Equal(new Size(4.5f, 2.5f), layout.FullSize);

            // A width of 0 scales x to 0, and growing back from 0 cannot restore it, so the x
            // origin and width stay 0.
            layout.Size = new Size(0, 2);
            layout.Size = new Size(4, 2);
            Assert.Equal(new Point(0, 1.75f), element.Origin);
            Assert.Equal(new Size(0, 0.5f), element.Size);
        }

        [Fact]
        public void LayoutWithEachElementKindIsSavedAndLoadedBackEqual()
        {
            var layout = NewLayout(out var workspace);
            Run(layout.AddElement, typeof(TextElement));
            Run(layout.AddElement, typeof(ImageElement));
            Run(layout.AddElement, typeof(ColorElement));
            var text = (TextElementViewModel)layout.Elements[0];
            // Italics false is set on purpose, to be kept apart from an unset null.
            text.Font = new Font("Georgia", 0.25f) { Bold = true, Italics = false };
            text.Text = "<font color=\"#FF0000\">Hit</font>";
            text.RoundedCorners = ElementViewModel.RoundedCornersFlags.All;
            ((ImageElementViewModel)layout.Elements[1]).Path = "art/a.png";
            ((ColorElementViewModel)layout.Elements[2]).Color = Color.FromArgb(128, 1, 2, 3);
            layout.Bleed = new Size(0.125f, 0.125f);
            Run(workspace.Save);

            var reloaded = Reloaded();

            Assert.Equal(layout.Bleed, reloaded.Bleed);
            Assert.Equal(
                Newtonsoft.Json.JsonConvert.SerializeObject(layout.Document),
                Newtonsoft.Json.JsonConvert.SerializeObject(reloaded.Document));
            var font = ((TextElementViewModel)reloaded.Elements[0]).Font;
            Assert.Equal(("Georgia", 0.25f, true), (font.Name, font.Size.Value, font.Bold.Value));
        }
    }
}
