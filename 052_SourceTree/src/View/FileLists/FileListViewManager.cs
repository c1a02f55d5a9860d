/*
 * Chooses and drives the file list presentations offered to the UI. MEF imports each
 * IFileListViewFactory, and each factory carries a FileListUiOption that describes one list style.
 * Options are exposed in a sorted list and can be looked up either by their type or by their
 * index. To build a view model, the manager finds the factory for the chosen option and passes it
 * three flags taken from the parent container: persistent selection, staging support and working
 * copy. The same factory can therefore yield lists that behave differently from one container to
 * the next.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Collections.ObjectModel;
using System.Linq;
using Microsoft.Extensions.Logging;
using SourceTree.ViewModel.Container;
using SourceTree.ViewModel.FileLists;
using SourceTree.ViewModel.Repositories;
using SourceTree.Logging;

namespace SourceTree.View.FileLists
{
    [Export(typeof(IFileListViewManager))]
    public class FileListViewManager : IFileListViewManager
    {
        public IEnumerable<IFileListViewFactory> FileListViewFactories { get; }

        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(FileListViewManager));

        [ImportingConstructor]
        public FileListViewManager(
            [ImportMany(typeof(IFileListViewFactory))]IEnumerable<IFileListViewFactory> fileListViewFactories)
        {
            FileListViewFactories = fileListViewFactories;
        }

        /// <summary>
        /// Builds a new collection on each get, ordered by Index and then by the option type's full
        /// name, so options with equal indices still sort the same way every time. For example,
        /// indices 1, 0, 1 put the 0 option first, followed by the two 1 options in name order.
        /// </summary>
        public ObservableCollection<FileListUiOption> AvailableViewUiOptions
        {
            get
            {
                if (FileListViewFactories == null)
                    return new ObservableCollection<FileListUiOption>();

                return new ObservableCollection<FileListUiOption>(
                    FileListViewFactories.OrderBy(factory => factory.FileListUiOption.Index)
                                         .ThenBy(factory => factory.FileListUiOption.Type.FullName)
                                         .Select(factory => factory.FileListUiOption)
                );
            }
        }

        public IFileListViewModel GenerateViewModel(FileListUiOption fileListUiOption, IFileListContainerViewModel parentFileListContainerViewModel)
        {
            var fileListViewFactory = GetFileListViewFactory(fileListUiOption);
            if (fileListViewFactory == null)
            {
                Logger.LogError("Unable to find IFileListViewFactory to generateViewModel from");
                return null;
            }
            // Each flag is computed independently from the container, and null containers or
            // repositories simply yield false for staging.
            var isSelectionPersistent = ContainerRequiresPersistentFileSelection(parentFileListContainerViewModel);
            var supportsStaging = DetermineIfStagingIsSupportedByDvcs(parentFileListContainerViewModel);
            var isWorkingCopy = IsWorkingCopyContainer(parentFileListContainerViewModel);
            return fileListViewFactory.GenerateViewModel(isSelectionPersistent, supportsStaging, isWorkingCopy);
        }

        /// <summary>
        /// Falls back to the first factory when no option has this index, so an unknown index still
        /// yields an option. It throws only when no factory is found at all.
        /// </summary>
        public FileListUiOption GetFileListUiOption(int index)
        {
            var factory = GetFileListViewFactory(index) ?? FileListViewFactories.FirstOrDefault();
            if (factory == null)
            {
                throw new Exception($"Unable to find FileListContainer option for index [{index}]  of any.");
            }
            return factory.FileListUiOption;
        }

        /// <summary>
        /// Matches on Type only, ignoring Index, and returns the first factory whose option type
        /// equals the given one; fileListUiOption must be non-null.
        /// </summary>
        public IFileListViewFactory GetFileListViewFactory(FileListUiOption fileListUiOption)
        {
            return FileListViewFactories == null
                ? null
                : FileListViewFactories.FirstOrDefault(flo => flo.FileListUiOption.Type.Equals(fileListUiOption.Type));
        }

        public IFileListViewFactory GetFileListViewFactory(int index)
        {
            return FileListViewFactories == null
                ? null
                : FileListViewFactories.FirstOrDefault(flo => flo.FileListUiOption.Index.Equals(index));
        }

        /// <summary>
        /// Staging counts as supported only when both the repository's handler and the container
        /// allow it. A missing container, repository or handler logs an error and is treated as
        /// unsupported.
        /// </summary>
        private bool DetermineIfStagingIsSupportedByDvcs(IFileListContainerViewModel parentFileListContainerViewModel)
        {
            if (parentFileListContainerViewModel == null)
            {
                Logger.LogError("parentFileListContainerViewModel is null");
                return false;
            }
            var repository = parentFileListContainerViewModel.Repository;
            if (repository == null)
            {
                Logger.LogError("Repository is null");
                return false;
            }
            var handler = repository.Handler;
            if (handler == null)
            {
                Logger.LogError("Handler is null");
                return false;
            }
            if (handler.SupportsStaging && parentFileListContainerViewModel.DvcsSupportsStaging)
            {
                return true;
            }
            return false;
        }

        /// <summary>
        /// Any subclass of AbstractWorkingCopyFileListContainerViewModel counts, not only exact
        /// instances of it.
        /// </summary>
        private bool IsWorkingCopyContainer(IFileListContainerViewModel parentFileListContainerViewModel)
        {
            if (parentFileListContainerViewModel is AbstractWorkingCopyFileListContainerViewModel)
            {
                return true;
            }
            return false;
        }
        /// <summary>
        /// Returns true for containers implementing ISingleFileListContainerViewModel; the result
        /// reaches the factory as isSelectionPersistent.
        /// </summary>
        private bool ContainerRequiresPersistentFileSelection(IFileListContainerViewModel parentFileListContainerViewModel)
        {
            if (parentFileListContainerViewModel is ISingleFileListContainerViewModel)
            {
                return true;
            }
            return false;
        }
    }
}
