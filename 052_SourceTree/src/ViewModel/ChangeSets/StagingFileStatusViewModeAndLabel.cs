/*
 * Pairs a staging view mode with its display label; both values are set only in the constructor.
 */
using SourceTree.Shared;

namespace SourceTree.ViewModel.ChangeSets
{
  public class StagingFileStatusViewModeAndLabel
  {
    public StagingFileStatusViewModeAndLabel( FileStatusStagingViewMode viewMode, string label )
    {
      ViewMode = viewMode;
      Label = label;
    }

    public FileStatusStagingViewMode ViewMode { get; private set; }

    public string Label { get; private set; }
  }
}
