using System;
using System.Collections.Generic;
using SourceTree.Model;

namespace SourceTree.ViewModel
{
    /// <summary>
    /// A repository's commit history as the repository tab shows it; SelectionChanged follows the rows
    /// the user selects.
    /// </summary>
    public interface ILogViewModel
    {
        Repository Repository { get; }

        IEnumerable<LogRow> SelectedLogRows { get; }

        event EventHandler<EventArgs> SelectionChanged;

        void SelectCommit(string commitSha);
    }
}
