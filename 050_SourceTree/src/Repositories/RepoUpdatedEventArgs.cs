using System;

namespace SourceTree.Repositories
{
    /// <summary>
    /// Says which parts of a repository changed: its working copy, its log, or both.
    /// </summary>
    public class RepoUpdatedEventArgs : EventArgs
    {
        public string Path { get; set; }

        public bool WorkingCopyUpdated { get; set; }

        public bool LogUpdated { get; set; }
    }
}
