/*
 * A log row with empty revision, hash, author and committer fields whose message getter asks for
 * more commits to be loaded.
 */
using System;
using SourceTree.Model;

namespace SourceTree.ViewModel {
    public class MoreCommitsLogRow : LogRow {
        private readonly Action<int, uint> _loadAction;
        private readonly int _skip;
        private readonly uint _rowsToLoad;

        public MoreCommitsLogRow(int skip, uint rowsToLoad, Action<int, uint> loadAction) {
            _skip = skip;
            _rowsToLoad = rowsToLoad;
            _loadAction = loadAction;
            Revision = string.Empty;
            CommitSHA = CommitSHAShort = string.Empty;
            Author = string.Empty;
            Committer = string.Empty;
        }

        public override string MessageFirstLine {
            get {
                // Every read calls the load action again with the same values, for example skip
                // 100 and rowsToLoad 50 each time; a null action is skipped.
                _loadAction?.Invoke(_skip, _rowsToLoad);
                return base.MessageFirstLine;
            }
            set => base.MessageFirstLine = value;
        }
    }
}
