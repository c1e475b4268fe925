/*
 * Keeps a list of workspace paths with the newest first, capped at ten. Adding a path that is
 * already listed moves it to the front.
 */
using System.Collections.Generic;

namespace CardEditor.Properties
{
    /// <summary>
    /// The workspaces opened last, the newest first.
    /// </summary>
    public class WorkspaceHistory
    {
        private const int MaxCount = 10;

        public List<string> Paths { get; set; } = new List<string>();

        public void Add(string path)
        {
            // Removing the path before inserting it keeps each path listed once.
            Paths.Remove(path);
            Paths.Insert(0, path);
            if (Paths.Count > MaxCount)
            {
                Paths.RemoveRange(MaxCount, Paths.Count - MaxCount);
            }
        }
    }
}
