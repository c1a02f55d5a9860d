/*
 * Lists the update states shown in the preferences view.
 */
namespace SourceTree.ViewModel.Preferences
{
    public enum UpdatingState
    {
        Undefined,
        UpToDate,
        Downloading,
        Checking,
        UpdateAvailable,
        Updated
    }
}
