/*
 * Replaces the program's file system, card renderer, bitmap loader and logger with test
 * implementations that record what they are asked to do, and registers them in Splat's Locator.
 * TestFileSystem resolves every relative path inside a new temporary folder. It answers each
 * dialog from values the test set beforehand: ChosenPath for single paths, and queues for document
 * path lists and selections. ServicesTest.Run queues a chosen path, gathers command exceptions
 * into Errors and executes the command. NewWorkspace and Reopen work over the same folder, and
 * Dispose deletes it. Parallel test runs are turned off because the Locator and the static Logger
 * are shared across the whole process.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using Core.Documents;
using Core.Drawing;
using Core.Util;
using Core.View_Models;
using Core.View_Models.Data_Set;
using Core.View_Models.Layout;
using ReactiveUI;
using Splat;
using Xunit;
using File = System.IO.File;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace Core.Tests
{
    /// <summary>
    /// An IFileSystem over a temporary folder, where relative paths start; its dialogs answer with
    /// what the test put in.
    /// </summary>
    public class TestFileSystem : IFileSystem
    {
        /// <summary>
        /// A new GUID in the folder name keeps each test's files apart. The directory is created as
        /// soon as the object is built.
        /// </summary>
        public string Root { get; } = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "cardeditor-" + Guid.NewGuid())).FullName;
        /// <summary>
        /// Each GetDocumentPaths call dequeues one list, so a test must enqueue one list per
        /// document dialog a command opens. Dequeuing from an empty queue throws
        /// InvalidOperationException.
        /// </summary>
        public Queue<IList<string>> DocumentPaths { get; } = new Queue<IList<string>>();
        public Queue<BaseDocumentViewModel> SelectedDocuments { get; } = new Queue<BaseDocumentViewModel>();
        public string ChosenPath { get; set; }
        /// <summary>
        /// When this is set, SaveImageToFile throws it instead of recording the save, so a test can
        /// make image saving fail.
        /// </summary>
        public Exception SaveError { get; set; }
        public List<(string Path, Image.Format Format, IBitmap Image)> Saved { get; } = new List<(string, Image.Format, IBitmap)>();

        public string PathOf(string relativePath) => Path.Combine(Root, relativePath);

        public bool GetExistingImage(string startPath, out string imgPath) => Answer(out imgPath);
        public bool GetOutputImage(string startDirectory, string startFile, Image.Format format, out string imgPath) => Answer(out imgPath);
        public bool GetDataSetImportFile(string startDirectory, out string filePath) => Answer(out filePath);
        public bool GetDirectory(string startDirectory, out string finalDirectory) => Answer(out finalDirectory);

        /// <summary>
        /// Shared by all four picker methods. A null ChosenPath makes the picker return false with
        /// a null path. Otherwise every picker returns that same path, whatever start folder or
        /// format it was given.
        /// </summary>
        bool Answer(out string path)
        {
            path = ChosenPath;
            return path != null;
        }

        public bool SaveImageToFile(string imgPath, Image.Format format, IBitmap image)
        {
            if (SaveError != null)
            {
                throw SaveError;
            }
            Saved.Add((imgPath, format, image));
            return true;
        }

        public IList<string> GetDocumentPaths<T>(string startDirectory, FileSystem.Operation operation, bool allowMultiple) where T : IDocument
            => GetDocumentPaths(typeof(T), startDirectory, operation, allowMultiple);
        /// <summary>
        /// The type, start folder, operation and multiple flag are ignored, and the next queued
        /// list is returned as it is.
        /// </summary>
        public IList<string> GetDocumentPaths(Type docType, string startDirectory, FileSystem.Operation operation, bool allowMultiple) => DocumentPaths.Dequeue();
        public BaseDocumentViewModel SelectDocument(IList<BaseDocumentViewModel> documents, string title) => SelectedDocuments.Dequeue();

        public bool Exists(string path) => File.Exists(PathOf(path));
        public bool IsReadOnly(string path) => new FileInfo(PathOf(path)).IsReadOnly;
        public Stream ReadLocalFile(string path) => new FileStream(PathOf(path), FileMode.Open);
        /// <summary>
        /// With create false, the file must already exist; FileMode.Truncate empties it before
        /// anything is written.
        /// </summary>
        public Stream WriteLocalFile(string path, bool create) => create ? File.Create(PathOf(path)) : new FileStream(PathOf(path), FileMode.Truncate);
        /// <summary>
        /// Returns whether the file existed beforehand. File.Delete does nothing for a missing
        /// file, so a second delete returns false.
        /// </summary>
        public bool DeleteLocalFile(string path)
        {
            var existed = Exists(path);
            File.Delete(PathOf(path));
            return existed;
        }
        public char DirectorySeparatorChar => Path.DirectorySeparatorChar;
        public char AltDirectorySeparatorChar => Path.AltDirectorySeparatorChar;
    }

    public class TestBitmap : IBitmap
    {
        public byte[] Data { get; set; }
    }

    public class TestBitmapLoader : IBitmapLoader
    {
        /// <summary>
        /// Copies the whole stream into the bitmap's byte array and ignores the requested size, so
        /// a test can compare the loaded bytes with the file's contents.
        /// </summary>
        public Task<IBitmap> Load(Stream sourceStream, float? desiredWidth, float? desiredHeight)
        {
            var copy = new MemoryStream();
            sourceStream.CopyTo(copy);
            return Task.FromResult<IBitmap>(new TestBitmap { Data = copy.ToArray() });
        }
    }

    public class TestRenderer : ICardRenderer
    {
        /// <summary>
        /// One entry per RenderCard call. It records FrontOrientation when useFrontOrient is true
        /// and BackOrientation otherwise.
        /// </summary>
        public List<(string Card, string Layout, OutputParams.Orientation Orientation)> Rendered { get; } = new List<(string, string, OutputParams.Orientation)>();

        public IBitmap RenderCard(CardDataViewModel card, LayoutViewModel layout, OutputParams outputParams, bool useFrontOrient)
        {
            Rendered.Add((card.Id, layout.DisplayName, useFrontOrient ? outputParams.FrontOrientation : outputParams.BackOrientation));
            return new TestBitmap();
        }
    }

    public class TestLogger : ILogger
    {
        /// <summary>
        /// Keeps only the message text and drops the level, type and exception. Because Logger is
        /// static, messages pile up across every test in the run.
        /// </summary>
        public List<string> Messages { get; } = new List<string>();
        public LogLevel Level => LogLevel.Debug;
        public void Write(string message, LogLevel logLevel) => Messages.Add(message);
        public void Write(Exception exception, string message, LogLevel logLevel) => Messages.Add(message);
        public void Write(string message, Type type, LogLevel logLevel) => Messages.Add(message);
        public void Write(Exception exception, string message, Type type, LogLevel logLevel) => Messages.Add(message);
    }

    /// <summary>
    /// Registers the services as the program does, over a new temporary folder.
    /// </summary>
    public abstract class ServicesTest : IDisposable
    {
        protected readonly TestFileSystem Files = new TestFileSystem();
        protected readonly TestRenderer Renderer = new TestRenderer();
        protected static readonly TestLogger Logger = new TestLogger();
        /// <summary>
        /// Run fills this from each command's ThrownExceptions, so a failing command is recorded
        /// here instead of escaping the test.
        /// </summary>
        protected readonly List<Exception> Errors = new List<Exception>();

        protected ServicesTest()
        {
            // ReactiveUI registers its own services when first used, so it goes first.
            _ = RxApp.MainThreadScheduler;
            Locator.CurrentMutable.RegisterConstant<IFileSystem>(Files);
            Locator.CurrentMutable.RegisterConstant<ICardRenderer>(Renderer);
            Locator.CurrentMutable.RegisterConstant<IBitmapLoader>(new TestBitmapLoader());
            Locator.CurrentMutable.RegisterConstant<ILogger>(Logger);
        }

        /// <summary>
        /// A new workspace with a document of each name, created through CreateAddDocuments.
        /// </summary>
        protected WorkspaceViewModel NewWorkspace(params string[] documents)
        {
            // Passing false builds an empty workspace named test.workspace in the test folder.
            // Reopen passes true and reads that file back.
            var workspace = new WorkspaceViewModel(Files.Root, "test.workspace", false);
            foreach (var document in documents)
            {
                // The document type comes from the name's extension, and Run queues the name as
                // the dialog's answer.
                Run(workspace.CreateAddDocuments, Core.Util.File.GetDocumentTypeFromFilePath(document), document);
            }
            return workspace;
        }

        /// <summary>
        /// If chosenPath is given, one single-path list is queued for the next document dialog.
        /// ThrownExceptions is subscribed before Execute so a failure during this run is already
        /// observed by a handler. Otherwise ReactiveUI passes it to its default exception handler.
        /// </summary>
        protected void Run<TParam>(ReactiveCommand<TParam, System.Reactive.Unit> command, TParam parameter, string chosenPath = null)
        {
            if (chosenPath != null)
            {
                Files.DocumentPaths.Enqueue(new List<string> { chosenPath });
            }
            command.ThrownExceptions.Subscribe(Errors.Add);
            // The empty error handler stops Execute's observable from rethrowing here; the
            // exception is recorded only through ThrownExceptions.
            command.Execute(parameter).Subscribe(_ => { }, _ => { });
        }

        /// <summary>
        /// Runs a parameterless command by passing Unit.Default.
        /// </summary>
        protected void Run(ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> command) => Run(command, System.Reactive.Unit.Default);

        protected WorkspaceViewModel Reopen() => new WorkspaceViewModel(Files.Root, "test.workspace", true);

        /// <summary>
        /// xUnit calls Dispose after each test. The recursive delete removes the folder together
        /// with every file saved into it.
        /// </summary>
        public void Dispose() => Directory.Delete(Files.Root, true);
    }
}
