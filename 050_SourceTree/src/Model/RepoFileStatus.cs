using System.Collections.Generic;

namespace SourceTree.Model
{
    /// <summary>
    /// Staged and unstaged lists; as a struct, copies share the same lists.
    /// </summary>
    public struct RepoFileStatus
    {
        /// <summary>
        ///     The list of staged changes
        /// </summary>
        public List<FileStatusRecord> stagingStatus;

        /// <summary>
        ///     The list of unstaged files
        /// </summary>
        public List<FileStatusRecord> workingCopyStatus;
    }
}
