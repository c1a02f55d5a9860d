/*
 * Lists the commit modes; StagedFiles and AllFiles are aliases sharing StagedChanges' and
 * SelectedFiles' values.
 */
namespace SourceTree.ViewModel
{
    public enum CommitMode
    {
        StagedChanges,
        SelectedFiles,
        Auto,
        StagedFiles = StagedChanges,
        AllFiles = SelectedFiles
    }
}
