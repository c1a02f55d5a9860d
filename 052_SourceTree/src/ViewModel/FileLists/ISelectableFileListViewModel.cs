/*
 * Adds one bindable command to the file list container contract.
 */
using SourceTree.ViewModel.Container;

namespace SourceTree.ViewModel.FileLists
{
    public interface ISelectableFileListViewModel : IFileListContainerViewModel
    {
        /// <summary>
        /// A WPF ICommand, so views can bind it directly.
        /// </summary>
        System.Windows.Input.ICommand StageUnstageAllCommand { get; }
    }
}
