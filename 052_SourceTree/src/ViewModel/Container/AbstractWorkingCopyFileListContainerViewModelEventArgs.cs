/*
 * Event arguments that carry the working-copy file-list container view-model and expose it
 * read-only through ViewModel.
 */
using System;


namespace SourceTree.ViewModel.Container;

internal class AbstractWorkingCopyFileListContainerViewModelEventArgs : EventArgs
{
    public AbstractWorkingCopyFileListContainerViewModelEventArgs(AbstractWorkingCopyFileListContainerViewModel viewModel)
    {
        ViewModel = viewModel;
    }

    public AbstractWorkingCopyFileListContainerViewModel ViewModel { get; }
}
