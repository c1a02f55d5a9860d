using SourceTree.UI.Theme.Wpf.Controls;

namespace SourceTree.Controls
{
    /// <summary>
    /// Base window of the program's dialogs.
    /// </summary>
    public class STWindow : PerMonitorDpiWindow
    {
    }
}
