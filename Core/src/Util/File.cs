/*
 * Collects file-related metadata and path helpers for the application. Reflection over the Core
 * assembly finds document types that can be referenced, and their DocumentAttribute extensions let
 * a file path be mapped back to a document type. Supported image and data set import extensions
 * are read from attributes on the image Format fields and on the importer types. The two path
 * helpers read separator characters from the IFileSystem service registered with the Splat
 * locator.
 */
using Core.Documents;
using Core.Util.Importers;
using Splat;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.IO;
using static Core.Drawing.Image;

namespace Core.Util
{
    public static class File
    {
        /// <summary>
        /// Gets a list of all <see cref="IDocument"/>s that are intended to be referenced by other documents
        /// </summary>
        public static IEnumerable<Type> ReferenceableDocumentTypes
        {
            // The sequence is lazy, so each enumeration rescans every defined type. A type is
            // yielded only if it implements IDocument and has a DocumentAttribute whose
            // CanBeReferenced is true.
            get {
                var assembly = typeof(File).GetTypeInfo().Assembly;
                foreach(var type in assembly.DefinedTypes)
                {
                    if(!type.ImplementedInterfaces.Contains(typeof(IDocument)))
                    {
                        continue;
                    }

                    var attribute = type.GetCustomAttribute<DocumentAttribute>();
                    if(attribute == null || !attribute.CanBeReferenced)
                    {
                        continue;
                    }

                    yield return type.AsType();
                }
            }
        }
        /// <summary>
        /// Each entry in InputImageFormats is matched by name to the field of the same name on
        /// Format, and the Extension of that field's ImageFormatAttribute is returned.
        /// </summary>
        public static IEnumerable<string> SupportedImageExtensions =>
            InputImageFormats.Select(format => typeof(Format).GetRuntimeField(format.ToString()).GetCustomAttribute<ImageFormatAttribute>().Extension);
        public static IEnumerable<string> SupportedDataSetImportExtensions
        {
            // Yields the extensions declared by each importer's DataSetImporterAttribute, in
            // importer order. Duplicates across importers are kept.
            get {
                foreach(var importerType in DataSetImportHelpers.GetAllImporterTypes)
                {
                    var attribute = importerType.GetCustomAttribute<DataSetImporterAttribute>();
                    foreach(var extension in attribute.Extensions)
                    {
                        yield return extension;
                    }
                }
            }
        }

        /// <summary>
        /// Only an absolute filepath is made relative; a relative one is returned unchanged. For
        /// example, folder C:\proj with file C:\proj\img\a.png becomes folder C:\proj\, and then
        /// img\a.png.
        /// </summary>
        public static string GetRelativePath(string filepath, string folder)
        {
            // Build a Uri for both filepath and folder
            var filepathUri = new Uri(filepath, UriKind.RelativeOrAbsolute);
            var filepathIsAbsoluteUri = filepathUri.IsAbsoluteUri;
            if(filepathIsAbsoluteUri)
            {
                var service = Splat.Locator.Current.GetService<IFileSystem>();
                var separator = service.DirectorySeparatorChar;

                // Without a trailing separator, Uri treats the folder's last segment as a file
                // name, and the result would be relative to its parent.
                if(!folder.EndsWith(separator.ToString()))
                {
                    folder += separator;
                }

                // MakeRelativeUri produces forward slashes and percent-escapes such as %20. These
                // are turned back into the platform separator and plain characters.
                return Uri.UnescapeDataString(new Uri(folder).MakeRelativeUri(filepathUri).ToString().Replace('/', separator));
            }

            return filepath;
        }
        /// <summary>
        /// Joins by plain concatenation, with no normalization. '\\' and '/' are the fallbacks when
        /// no IFileSystem is registered. rootPath must be non-empty because Last() throws on an
        /// empty string. For example, root C:\cards with a.png gives C:\cards\a.png, and root
        /// C:\cards/ gives C:\cards/a.png.
        /// </summary>
        public static string GetFullPath(string rootPath, string relativePath)
        {
            var service = Splat.Locator.Current.GetService<IFileSystem>();
            var separator = service?.DirectorySeparatorChar ?? '\\';
            var altSeparator = service?.AltDirectorySeparatorChar ?? '/';
            if(rootPath.Last() == separator || rootPath.Last() == altSeparator)
            {
                return rootPath + relativePath;
            }

            return rootPath + separator + relativePath;
        }

        /// <summary>
        /// Returns the first referenceable type whose attribute Extension equals the file's
        /// extension, ignoring case. Path.GetExtension keeps the leading dot, so the attribute
        /// value must include it to match. Returns null when nothing matches.
        /// </summary>
        public static Type GetDocumentTypeFromFilePath(string filepath)
        {
            var ext = Path.GetExtension(filepath);
            foreach(var type in ReferenceableDocumentTypes)
            {
                var fileType = type.GetTypeInfo().GetCustomAttribute<DocumentAttribute>();
                if(fileType.Extension.Equals(ext, StringComparison.OrdinalIgnoreCase))
                {
                    return type;
                }
            }
            return null;
        }
    }
}
