/*
 * Drives the workspace view model's commands over the temporary folder. It covers saving and
 * reopening, reporting documents or workspace files that fail to load, and adding, removing,
 * deleting, opening, closing and saving documents. Each test builds a workspace with NewWorkspace
 * and runs commands through Run. It then checks view-model state, the collected Errors or the
 * files on disk. Reopen reads the saved workspace back from the same folder, which proves what was
 * actually written.
 */
using System.IO;
using System.Linq;
using Core.Exceptions;
using Core.View_Models;
using Core.View_Models.Data_Set;
using Core.View_Models.Glyph_Set;
using Core.View_Models.Layout;
using Xunit;

namespace Core.Tests
{
    public class WorkspaceTests : ServicesTest
    {
        [Fact]
        public void NewWorkspaceIsSavedAndOpenedAgainWithItsDocuments()
        {
            var workspace = NewWorkspace("cards.dataset", "icons.glyphs", "front.layout");
            // Save writes test.workspace and each new document into the folder, which is where
            // Reopen looks for them.
            Run(workspace.Save);

            var reopened = Reopen();

            Assert.Empty(Errors);
            // Documents come back in the order they were added, each as the view model for its
            // extension.
            Assert.Collection(reopened.Documents,
                doc => Assert.IsType<DataSetViewModel>(doc),
                doc => Assert.IsType<GlyphSetViewModel>(doc),
                doc => Assert.IsType<LayoutViewModel>(doc));
            Assert.All(reopened.Documents, doc => Assert.Equal(BaseDocumentViewModel.Status.Available, doc.CurrentStatus));
            Assert.Equal(new[] { "Data Sets", "Glyph Sets", "Layouts" }, reopened.Documents.Select(doc => doc.DocGroupName));
            Assert.Single(reopened.Layouts);
            // A workspace that has just been loaded is not dirty.
            Assert.False(reopened.IsDirty);
        }

        [Fact]
        public void DocumentThatFailsToLoadIsReportedWhileTheOthersLoad()
        {
            var workspace = NewWorkspace("good.layout", "bad.layout");
            Run(workspace.Save);
            // Overwriting one saved layout with invalid JSON makes only that document fail to
            // load.
            File.WriteAllText(Files.PathOf("bad.layout"), "{ not json");

            // The constructor throws a FailedOperationException that lists the failed document
            // with a reason. By then good.layout has already been loaded and logged.
            var failure = Assert.Throws<FailedOperationException>(() => Reopen());

            var failed = Assert.Single(failure.FailedDocs);
            Assert.Equal("bad.layout", failed.Path);
            Assert.NotNull(failed.Reason);
            // EndsWith allows any text before the document name. Contains copes with messages that
            // the shared static logger kept from earlier tests.
            Assert.Contains(Logger.Messages, message => message.EndsWith("Loaded document good.layout"));
        }

        [Fact]
        public void WorkspaceFileThatCannotBeReadIsReportedByName()
        {
            // An unreadable workspace file is reported in FailedDocs under its own file name.
            File.WriteAllText(Files.PathOf("test.workspace"), "[");

            var failure = Assert.Throws<FailedOperationException>(() => Reopen());

            Assert.Equal("test.workspace", Assert.Single(failure.FailedDocs).Path);
        }
    }

    public class DocumentTests : ServicesTest
    {
        [Fact]
        public void CreateAddDocumentsCreatesByExtensionOrAddsAnExistingFileAndOpensIt()
        {
            // A second workspace in the same folder saves existing.glyphs, so a real file exists
            // for the workspace below to add.
            var other = NewWorkspace("existing.glyphs");
            Run(other.Save);
            var workspace = NewWorkspace("new.layout");

            // The file already exists, so it is loaded with status Available rather than created
            // as New. It is also opened and becomes the selected open document.
            Run(workspace.CreateAddDocuments, typeof(Documents.GlyphSet), "existing.glyphs");

            Assert.Empty(Errors);
            var created = Assert.IsType<LayoutViewModel>(workspace.Documents[0]);
            Assert.Equal(BaseDocumentViewModel.Status.New, created.CurrentStatus);
            Assert.True(created.IsDirty);
            var added = Assert.IsType<GlyphSetViewModel>(workspace.Documents[1]);
            Assert.Equal(BaseDocumentViewModel.Status.Available, added.CurrentStatus);
            Assert.Equal(new BaseDocumentViewModel[] { created, added }, workspace.OpenDocs);
            Assert.Same(added, workspace.SelectedOpenDoc);

            // Adding a path the workspace already holds leaves the count at two.
            Run(workspace.CreateAddDocuments, typeof(Documents.Layout), "new.layout");
            Assert.Equal(2, workspace.Documents.Count);
        }

        [Fact]
        public void AddingAFileOfNoDocumentTypeIsReported()
        {
            var workspace = NewWorkspace();
            File.WriteAllText(Files.PathOf("notes.txt"), "");

            // The .txt extension maps to no document type, so the command fails. Errors gets a
            // FailedOperationException naming the file, and nothing is added.
            Run(workspace.CreateAddDocuments, typeof(Documents.Layout), "notes.txt");

            var failure = Assert.IsType<FailedOperationException>(Assert.Single(Errors));
            Assert.Equal("notes.txt", Assert.Single(failure.FailedDocs).Path);
            Assert.Empty(workspace.Documents);
        }

        [Fact]
        public void RemovingADirtyDocumentAsksAndNoKeepsIt()
        {
            var workspace = NewWorkspace("a.layout");
            var answer = false;
            // The lambda reads answer each time it runs, so changing answer below changes the
            // reply to the next confirmation.
            workspace.ConfirmRemoveDirtyDoc.RegisterHandler(context => context.SetOutput(answer));
            workspace.SelectedDocument = workspace.Documents[0];

            // A newly created layout is dirty, so removing it asks for confirmation, and a false
            // answer keeps the document.
            Run(workspace.RemoveSelectedDocument);
            Assert.Single(workspace.Documents);

            answer = true;
            Run(workspace.RemoveSelectedDocument);
            Assert.Empty(workspace.Documents);
            Assert.Empty(workspace.OpenDocs);
            // Removal also takes the document out of OpenDocs and Layouts.
            Assert.Empty(workspace.Layouts);
        }

        [Fact]
        public void CleanDocumentIsRemovedWithoutAskingAndItsFileStays()
        {
            var workspace = NewWorkspace("a.layout");
            // After saving, the document is clean. No confirmation handler is registered, so
            // Errors staying empty shows that no question was asked.
            Run(workspace.Save);
            workspace.SelectedDocument = workspace.Documents[0];

            Run(workspace.RemoveSelectedDocument);

            Assert.Empty(Errors);
            Assert.Empty(workspace.Documents);
            Assert.True(File.Exists(Files.PathOf("a.layout")));
            // Saving and reopening shows the document is gone from the workspace file, even though
            // its own file stays on disk.
            Run(workspace.Save);
            Assert.Empty(Reopen().Documents);
        }

        [Fact]
        public void DeleteRemovesTheDocumentAndItsFile()
        {
            var workspace = NewWorkspace("a.layout");
            Run(workspace.Save);
            workspace.SelectedDocument = workspace.Documents[0];

            Run(workspace.DeleteSelectedDocument);

            Assert.Empty(workspace.Documents);
            Assert.False(File.Exists(Files.PathOf("a.layout")));
        }

        [Fact]
        public void OpenAndCloseFollowTheSelection()
        {
            var workspace = NewWorkspace("a.layout", "b.layout");
            // Newly created documents are all open, so OpenDocs holds both layouts.
            workspace.SelectedOpenDoc = workspace.OpenDocs[0];

            // Closing clears SelectedOpenDoc rather than moving the selection to the remaining
            // document.
            Run(workspace.CloseSelectedDocument);

            Assert.Equal(new[] { workspace.Documents[1] }, workspace.OpenDocs);
            Assert.Null(workspace.SelectedOpenDoc);
            workspace.SelectedDocument = workspace.Documents[0];
            // Opening the selected document makes it the selected open document.
            Run(workspace.OpenSelectedDocument);
            Assert.Same(workspace.Documents[0], workspace.SelectedOpenDoc);
        }

        [Fact]
        public void SaveWritesTheWorkspaceAndEveryDirtyDocument()
        {
            var workspace = NewWorkspace("a.layout");
            Run(workspace.Save);
            var layout = (LayoutViewModel)workspace.Documents[0];
            // Changing a layout's size makes the document dirty, and the workspace reports dirty
            // as a result.
            layout.Size = new Drawing.Size(3, 4);
            Assert.True(workspace.IsDirty);

            Run(workspace.Save);

            Assert.False(workspace.IsDirty);
            // The new size is read back from disk, which proves Save wrote the dirty document.
            Assert.Equal(new Drawing.Size(3, 4), ((LayoutViewModel)Reopen().Documents[0]).Size);
        }
    }
}
