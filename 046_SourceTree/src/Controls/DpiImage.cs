using System.Windows;
using System.Windows.Controls;
using SourceTree.UI.Theme.Wpf.Controls;

namespace SourceTree.Controls
{
    /// <summary>
    /// An image that converts its bound source again when the main window moves to a monitor of another DPI.
    /// </summary>
    public class DpiImage : Image
    {
        public DpiImage()
        {
            Loaded += (s, e) => { if (Application.Current?.MainWindow is PerMonitorDpiWindow w) w.DPIChanged += OnDpiChanged; };
            Unloaded += (s, e) => { if (Application.Current?.MainWindow is PerMonitorDpiWindow w) w.DPIChanged -= OnDpiChanged; };
        }

        private void OnDpiChanged(double dpi, PerMonitorDpiWindow sender)
        {
            GetBindingExpression(SourceProperty)?.UpdateTarget();
        }
    }
}
