/*
 * Declares what the core needs from the platform: file dialogs, existence and read-only checks,
 * and streams for reading, writing and deleting files. The Operation kinds tell a document dialog
 * whether it creates, opens, does either or saves. The bool methods with an out path return
 * whether a path was chosen.
 */
using System;
using System.Collections.Generic;
using System.IO;
using Core.Documents;
using Core.Drawing;
using Core.View_Models;
using Splat;

namespace Core.Util
{
    public static class FileSystem
    {
        public enum Operation
        {
            New,
            Open,
            CreateOrOpen,
            Save
        }
    }

    /// <summary>
    /// The platform's files and file dialogs; the program registers it with Splat's locator. A
    /// dialog the user cancels answers false or null.
    /// </summary>
    public interface IFileSystem
    {
        bool GetExistingImage(string startPath, out string imgPath);

        bool GetOutputImage(string startDirectory, string startFile, Image.Format format, out string imgPath);

        bool SaveImageToFile(string imgPath, Image.Format format, IBitmap image);

        /// <summary>
        /// The generic form names the document type by T; the other takes it as a Type, for callers
        /// that hold the type only at run time.
        /// </summary>
        IList<string> GetDocumentPaths<T>(string startDirectory, FileSystem.Operation operation, bool allowMultiple) where T : IDocument;

        IList<string> GetDocumentPaths(Type docType, string startDirectory, FileSystem.Operation operation, bool allowMultiple);

        BaseDocumentViewModel SelectDocument(IList<BaseDocumentViewModel> documents, string title);

        bool GetDataSetImportFile(string startDirectory, out string filePath);

        bool GetDirectory(string startDirectory, out string finalDirectory);

        bool Exists(string path);

        bool IsReadOnly(string path);

        Stream ReadLocalFile(string path);

        Stream WriteLocalFile(string path, bool create);

        bool DeleteLocalFile(string path);

        char DirectorySeparatorChar { get; }

        char AltDirectorySeparatorChar { get; }
    }
}
