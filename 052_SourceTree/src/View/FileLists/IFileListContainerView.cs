namespace SourceTree.View.FileLists
{
    /// <summary>
    /// A view that shows a file list container view model.
    /// </summary>
    public interface IFileListContainerView
    {
    }
}
