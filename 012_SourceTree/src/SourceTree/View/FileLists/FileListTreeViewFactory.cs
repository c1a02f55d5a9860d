/*
 * Exports the tree layout as a selectable file list style. FileListUiOption describes the choice:
 * its position, label and icon. GenerateViewModel builds a FileListTreeViewModel that shares the
 * injected custom actions manager.
 */
using System;
using System.ComponentModel.Composition;
using SourceTree.CustomActions;
using SourceTree.Localisation;
using SourceTree.ViewModel.FileLists;
using Expr = System.Linq.Expressions.Expression;

namespace SourceTree.View.FileLists
{
  [Export(typeof(IFileListViewFactory))]
  public class FileListTreeViewFactory : IFileListViewFactory
  {
    #region Constants

    private const int Index = 2;

    private const string IconPath = "/SourceTree.UI.Theme.Wpf;Component/Icons/Chrome/tree_view.tiff";

    #endregion

    #region Fields

    private readonly Type type = typeof(FileListTreeViewFactory);

    #endregion

    [ImportingConstructor]
    public FileListTreeViewFactory(ICustomActionsManager customActionsManager)
    {
      // A null manager is rejected here, so every generated view model gets one.
      Require.ArgumentNotNull(() => customActionsManager);
      CustomActionsManager = customActionsManager;
    }

    #region Properties

    public ICustomActionsManager CustomActionsManager { get; }

    #endregion

    #region IFileListViewFactory Properties

    /// <summary>
    /// A new option object is built on each read.
    /// </summary>
    public FileListUiOption FileListUiOption => new FileListUiOption(Index, type, Labels.TreeView, IconPath);

    #endregion

    #region IFileListViewFactory Methods

    /// <summary>
    /// Arguments pass by position: enableStaging becomes perFileCheckBoxesEnabled, supportsStaging
    /// becomes dvcsSupportsStaging, and the scheduler is left at its null default.
    /// </summary>
    public IFileListViewModel GenerateViewModel(bool enableStaging, bool supportsStaging, bool isWorkingCopy)
    {
      return new FileListTreeViewModel(CustomActionsManager, enableStaging, supportsStaging, isWorkingCopy);
    }

    #endregion
  }
}
