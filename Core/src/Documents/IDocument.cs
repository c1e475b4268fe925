using System;

namespace Core.Documents
{
    /// <summary>
    /// A document of the workspace, saved and loaded whole as JSON by its view model.
    /// </summary>
    public interface IDocument
    {
    }

    /// <summary>
    /// Describes a document type for the file dialogs and the document list. Extension includes
    /// its dot.
    /// </summary>
    [AttributeUsage(AttributeTargets.Class)]
    public class DocumentAttribute : Attribute
    {
        public DocumentAttribute(string extension, string description, string groupingHeader)
        {
            Extension = extension;
            Description = description;
            GroupingHeader = groupingHeader;
        }

        public string Extension { get; }

        public string Description { get; }

        public string GroupingHeader { get; }

        /// <summary>
        /// Whether workspaces hold documents of this type.
        /// </summary>
        public bool CanBeReferenced { get; set; } = true;
    }
}
