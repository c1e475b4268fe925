using System.Collections.Generic;

namespace Core.Documents
{
    [Document(".workspace", "Workspace", "Workspaces", CanBeReferenced = false)]
    public class Workspace : IDocument
    {
        /// <summary>
        /// Paths of the workspace's documents, relative to its root folder.
        /// </summary>
        public List<string> Documents { get; set; } = new List<string>();
    }
}
