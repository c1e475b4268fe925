/*
 * Finds data set importers by attribute and guesses field types from sample values. Importer
 * classes are tagged with the file extensions they read. GetAllImporterTypes scans every loaded
 * assembly for tagged types, and GetImporterForExtension creates the first one that lists a given
 * extension. GetFieldTypeFromData classifies a string as a colour, an image path or plain text.
 */
using System;
using System.IO;
using System.Linq;
using Core.Documents;
using System.Collections.Generic;
using System.Reflection;

namespace Core.Util.Importers
{

    [AttributeUsage(AttributeTargets.Class)]
    public class DataSetImporterAttribute : Attribute
    {
        public string[] Extensions { get; }

        /// <summary>
        /// Extensions are stored as given. The CSV importer lists ".csv" with its dot, the same
        /// form Path.GetExtension returns.
        /// </summary>
        public DataSetImporterAttribute(params string[] extensions)
        {
            Extensions = extensions;
        }
    }

    public static class DataSetImportHelpers
    {
        /// <summary>
        /// Checks run in order: a value Color.Parse accepts is a colour, a value ending in a
        /// supported image extension is an image, and anything else is text. For example,
        /// "back.png" is an image if .png is among SupportedImageExtensions.
        /// </summary>
        public static FieldType GetFieldTypeFromData(string data)
        {
            if (Drawing.Color.Parse(data) != null)
            {
                return FieldType.Color;
            }

            // Path.GetExtension can throw ArgumentException for strings with invalid path
            // characters, and such values count as text.
            try
            {
                var extension = Path.GetExtension(data);
                if (!string.IsNullOrEmpty(extension) && File.SupportedImageExtensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    return FieldType.Image;
                }
            }
            catch (ArgumentException)
            {
                return FieldType.Text;
            }

            return FieldType.Text;
        }

        public static IEnumerable<TypeInfo> GetAllImporterTypes
        {
            get
            {
                // AppDomain is reached by reflection through the assembly that defines string, and
                // its GetAssemblies method is then invoked the same way.
                var currentDomain = typeof (string).GetTypeInfo().Assembly.GetType("System.AppDomain")
                                           .GetRuntimeProperty("CurrentDomain")
                                           .GetMethod.Invoke(null, new object[] {});
                var assemblies = currentDomain.GetType()
                                           .GetRuntimeMethod("GetAssemblies", new Type[0])
                                           .Invoke(currentDomain, new object[] {}) as Assembly[];
                // If the reflection result is not an assembly array, the sequence is empty.
                if (assemblies != null)
                {
                    foreach (var assembly in assemblies)
                    {
                        foreach (var type in assembly.DefinedTypes)
                        {
                            var attribute = type.GetCustomAttribute<DataSetImporterAttribute>();
                            if (attribute != null)
                            {
                                // This property is an iterator, so every enumeration repeats the
                                // whole assembly scan.
                                yield return type;
                            }

                        }
                    }
                }
            }
        }

        public static IDataSetImporter GetImporterForExtension(string extension)
        {
            if (string.IsNullOrEmpty(extension))
            {
                return null;
            }

            // Types are scanned in assembly order and the first importer listing the extension is
            // returned; matching ignores case, as Windows file names do.
            foreach (var importerType in GetAllImporterTypes)
            {
                if (importerType.GetCustomAttribute<DataSetImporterAttribute>().Extensions.Contains(extension, StringComparer.OrdinalIgnoreCase))
                {
                    // A new instance is created on each call, which requires a parameterless
                    // constructor. A type that is not an IDataSetImporter yields null through the
                    // as cast.
                    return Activator.CreateInstance(importerType.AsType()) as IDataSetImporter;
                }
            }

            return null;
        }
    }
}
