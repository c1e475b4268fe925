/*
 * Implements the application's file-system abstraction on Windows with common file dialogs for
 * images, documents, data-set import files and folders. It also has thin wrappers over FileInfo
 * and FileStream for existence checks, reads, writes and deletes. Dialog filters are built from
 * the supported-extension lists and from DocumentAttribute metadata on document types. Each dialog
 * is owned by the active WPF window found by GetActiveWindow. Images are saved with the WPF
 * encoder that matches the requested format, and failures are logged through Splat.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Windows;
using CardEditor.Dialogs;
using Core.Documents;
using Core.Drawing;
using Core.Util;
using Core.View_Models;
using Microsoft.Win32;
using Splat;
using File = Core.Util.File;

namespace CardEditor.Util
{
    public class WindowsFileSystem : IFileSystem, IEnableLogger
    {
        /// <summary>
        /// Builds a filter of the form "label (*.a;*.b)|*.a;*.b" with only an asterisk placed
        /// before each extension; extensions .png and .jpg give "Supported Image files
        /// (*.png;*.jpg)|*.png;*.jpg".
        /// </summary>
        private string ImageFileFilter
        {
            get
            {
                var sb = new StringBuilder();
                var extensions = File.SupportedImageExtensions.ToList();
                for (int i = 0; i < extensions.Count; i++)
                {
                    sb.Append($"*{extensions[i]}");
                    if (i < extensions.Count - 1)
                        sb.Append(";");
                }
                return $"Supported Image files ({sb})|{sb}";
            }
        }

        /// <summary>
        /// Uses the same filter layout as ImageFileFilter but over the importable data-set
        /// extensions, and an empty list gives an empty pattern.
        /// </summary>
        private string DataSetImportFileFilter
        {
            get
            {
                var sb = new StringBuilder();
                var extensions = File.SupportedDataSetImportExtensions.ToList();
                for (int i = 0; i < extensions.Count; i++)
                {
                    sb.Append($"*{extensions[i]}");
                    if (i < extensions.Count - 1)
                        sb.Append(";");
                }
                return $"Importable Data Set files ({sb})|{sb}";
            }
        }

        /// <summary>
        /// Each referenceable document type must carry DocumentAttribute, since its Extension is
        /// read without a null check.
        /// </summary>
        private string ReferenceableDocumentFilter
        {
            get
            {
                var sb = new StringBuilder();
                var types = File.ReferenceableDocumentTypes.ToList();
                for (int i = 0; i < types.Count; i++)
                {
                    var attrib = types[i].GetCustomAttribute<DocumentAttribute>();
                    sb.Append($"*{attrib.Extension}");
                    if (i < types.Count - 1)
                        sb.Append(";");
                }
                return $"Card Editor documents ({sb})|{sb}";
            }
        }

        public bool GetExistingImage(string startPath, out string imgPath)
        {
            var dialog = new OpenFileDialog
            {
                Multiselect = false,
                InitialDirectory = startPath,
                Filter = ImageFileFilter,
                RestoreDirectory = true
            };
            // On cancel, imgPath is set to null and false is returned; a single file is chosen
            // because Multiselect is off.
            bool result = dialog.ShowDialog(GetActiveWindow()).IsValidAndTrue();
            imgPath = result ? dialog.FileName : null;
            return result;
        }

        public bool GetOutputImage(string startDirectory, string startFile, Image.Format format, out string imgPath)
        {
            // Only the extension of the requested format is offered, AddExtension appends it to a
            // bare name, and replacing an existing file asks for confirmation.
            var dialog = new SaveFileDialog {AddExtension = true, Filter = $"Card Image (*{Image.GetExtension(format)})|*{Image.GetExtension(format)}", InitialDirectory = startDirectory, FileName = startFile, OverwritePrompt = true, RestoreDirectory = true};
            if (dialog.ShowDialog(GetActiveWindow()).IsValidAndTrue())
            {
                imgPath = dialog.FileName;
                return true;
            }
            imgPath = null;
            return false;
        }

        public bool SaveImageToFile(string imgPath, Image.Format format, IBitmap image)
        {
            // Passing true creates or overwrites the file. The using block disposes the stream on
            // success and on failure, but an error while opening the file happens outside the try
            // and reaches the caller.
            using (var fileStreamCard = WriteLocalFile(imgPath, true))
            {
                try
                {
                    switch (format)
                    {
                        case Image.Format.BMP:
                            // Each branch wraps the native bitmap in a single frame and writes it
                            // straight to the open stream.
                            var bmpEncoder = new System.Windows.Media.Imaging.BmpBitmapEncoder {Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(image.ToNative()) } };
                            bmpEncoder.Save(fileStreamCard);
                            break;
                        case Image.Format.JPEG:
                            // JPEG is encoded at quality level 100, the highest setting.
                            var jpegEncoder = new System.Windows.Media.Imaging.JpegBitmapEncoder { QualityLevel = 100, Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(image.ToNative()) } };
                            jpegEncoder.Save(fileStreamCard);
                            break;
                        case Image.Format.PNG:
                            var pngEncoder = new System.Windows.Media.Imaging.PngBitmapEncoder {Frames = {System.Windows.Media.Imaging.BitmapFrame.Create(image.ToNative())}};
                            pngEncoder.Save(fileStreamCard);
                            break;
                        case Image.Format.TIFF:
                            var tifEncoder = new System.Windows.Media.Imaging.TiffBitmapEncoder { Frames = { System.Windows.Media.Imaging.BitmapFrame.Create(image.ToNative()) } };
                            tifEncoder.Save(fileStreamCard);
                            break;
                    }
                }
                catch (Exception e)
                {
                    this.Log().ErrorException($"Failed to save card to file", e);
                    return false;
                }
            }
            return true;
        }

        /// <summary>
        /// The generic form forwards to the Type overload with typeof(T).
        /// </summary>
        public IList<string> GetDocumentPaths<T>(string startDirectory, FileSystem.Operation operation, bool allowMultiple) where T : IDocument => GetDocumentPaths(typeof(T), startDirectory, operation, allowMultiple);

        public IList<string> GetDocumentPaths(Type docType, string startDirectory, FileSystem.Operation operation, bool allowMultiple)
        {
            FileDialog dialog;
            // The operation decides the dialog kind and whether the chosen file must exist: New
            // and Save use a save dialog, while Open and CreateOrOpen use an open dialog. The
            // method returns every selected path, or null on cancel.
            switch (operation)
            {
                case FileSystem.Operation.New:
                    // docType must carry DocumentAttribute, because both the title and the filter
                    // read its Description and Extension.
                    dialog = new SaveFileDialog {Filter = GetDocumentFilter(docType), InitialDirectory = startDirectory, RestoreDirectory = true, AddExtension = true, CheckFileExists = false, Title = $"Create new {docType.GetCustomAttribute<DocumentAttribute>().Description}"};
                    break;
                case FileSystem.Operation.Open:
                    dialog = new OpenFileDialog {Multiselect = allowMultiple, Filter = GetDocumentFilter(docType), InitialDirectory = startDirectory, RestoreDirectory = true, AddExtension = true, CheckFileExists = true, Title = $"Open {docType.GetCustomAttribute<DocumentAttribute>().Description}"};
                    break;
                case FileSystem.Operation.CreateOrOpen:
                    // The CreateOrOpen operation uses an open dialog that also accepts names of files
                    // that do not exist, so the user can open or create.
                    dialog = new OpenFileDialog {Multiselect = allowMultiple, Filter = GetDocumentFilter(docType), InitialDirectory = startDirectory, RestoreDirectory = true, AddExtension = true, CheckFileExists = false, Title = $"Open or create new {docType.GetCustomAttribute<DocumentAttribute>().Description}"};
                    break;
                case FileSystem.Operation.Save:
                    dialog = new SaveFileDialog { Filter = GetDocumentFilter(docType), InitialDirectory = startDirectory, RestoreDirectory = true, AddExtension = true, CheckFileExists = false, Title = $"Save {docType.GetCustomAttribute<DocumentAttribute>().Description}" };
                    break;
                // Any operation other than these four throws before a dialog is shown.
                default: throw new InvalidOperationException();
            }
            // FileNames holds one path unless Multiselect allowed more.
            return dialog.ShowDialog(GetActiveWindow()).IsValidAndTrue() ? dialog.FileNames.ToList() : null;
        }

        public BaseDocumentViewModel SelectDocument(IList<BaseDocumentViewModel> documents, string title)
        {
            // The selection dialog is modal over the active window, and null is returned unless it
            // closes with a true result.
            var dialog = new DocumentSelectDialog(documents) {Title = title, Owner = GetActiveWindow()};

            var result = dialog.ShowDialog();
            return result.HasValue && result.Value ? dialog.SelectedDocument : null;
        }

        public bool GetDataSetImportFile(string startDirectory, out string filePath)
        {
            // CheckFileExists is false, so the name of a file that does not exist can be returned.
            var dialog = new OpenFileDialog {AddExtension = true, CheckFileExists = false, Multiselect = false, InitialDirectory = startDirectory, RestoreDirectory = true, Filter = DataSetImportFileFilter };

            var result = dialog.ShowDialog(GetActiveWindow()).IsValidAndTrue();
            filePath = result ? dialog.FileName : null;
            return result;
        }

        public bool GetDirectory(string startDirectory, out string finalDirectory)
        {
            var dialog = new System.Windows.Forms.FolderBrowserDialog {SelectedPath = startDirectory, ShowNewFolderButton = true};
            // A WinForms folder browser needs its owner through GetIWin32Window, and only OK
            // counts as a chosen folder.
            if (dialog.ShowDialog(GetActiveWindow().GetIWin32Window()) == System.Windows.Forms.DialogResult.OK)
            {
                finalDirectory = dialog.SelectedPath;
                return true;
            }
            finalDirectory = null;
            return false;
        }

        /// <summary>
        /// Gives false for a directory path, because FileInfo only reports files.
        /// </summary>
        public bool Exists(string path) => new FileInfo(path).Exists;

        public bool IsReadOnly(string path)
        {
            var fileInfo = new FileInfo(path);
            return fileInfo.IsReadOnly;
        }

        /// <summary>
        /// Opens for reading only, sharing the file with other readers and writers, such as a
        /// spreadsheet that has it open; the caller closes the stream once read.
        /// </summary>
        public Stream ReadLocalFile(string path) => new FileStream(path, FileMode.Open, FileAccess.Read, FileShare.ReadWrite);

        /// <summary>
        /// When create is true the file is created or overwritten. When it is false an existing
        /// file is opened and truncated to zero length, which throws if the file is missing.
        /// </summary>
        public Stream WriteLocalFile(string path, bool create) => create ? System.IO.File.Create(path) : new FileStream(path, FileMode.Truncate);

        public bool DeleteLocalFile(string path)
        {
            var fileInfo = new FileInfo(path);
            // Returns whether there was a file to delete, and a missing file is not treated as an
            // error.
            if (fileInfo.Exists)
            {
                fileInfo.Delete();
                return true;
            }
            return false;
        }

        public char DirectorySeparatorChar => System.IO.Path.DirectorySeparatorChar;
        public char AltDirectorySeparatorChar => System.IO.Path.AltDirectorySeparatorChar;

        private string GetDocumentFilter(Type docType)
        {
            var attrib = docType.GetCustomAttribute<DocumentAttribute>();
            return $"{attrib.Description} (*{attrib.Extension})|*{attrib.Extension}";
        }

        /// <summary>
        /// Returns the first active window; First throws InvalidOperationException when no window
        /// of the application is active.
        /// </summary>
        public static Window GetActiveWindow() => Application.Current.Windows.OfType<Window>().First(x => x.IsActive);
    }
}
