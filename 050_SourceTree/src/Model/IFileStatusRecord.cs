/*
 * One file's status entry: type, path and selection, with Selected as the legacy counterpart of
 * IsSelected.
 */
namespace SourceTree.Model
{
    public interface IFileStatusRecord
    {
        /// <summary>
        ///     Legacy
        /// </summary>
        bool Selected { get; set; }

        FileStatusRecord.FileStatusEntityType Type { get; }

        string Filepath { get; }

        bool IsSelected { get; set; }
    }
}
