using System;
using System.Windows;
using System.Windows.Media;

namespace SourceTree.UI.Theme.Wpf.Controls
{
    /// <summary>
    /// A window that knows the DPI of the monitor it stands on and tells when it moves to a monitor
    /// with another DPI. ScaleFactor is that DPI over 96, so 120 DPI gives 1.25.
    /// </summary>
    public class PerMonitorDpiWindow : Window
    {
        public double CurrentDpi { get; private set; } = 96.0;

        public double ScaleFactor => CurrentDpi / 96.0;

        public event Action<double, PerMonitorDpiWindow> DPIChanged;

        protected override void OnSourceInitialized(EventArgs e)
        {
            base.OnSourceInitialized(e);
            CurrentDpi = VisualTreeHelper.GetDpi(this).PixelsPerInchX;
        }

        protected override void OnDpiChanged(DpiScale oldDpi, DpiScale newDpi)
        {
            base.OnDpiChanged(oldDpi, newDpi);
            CurrentDpi = newDpi.PixelsPerInchX;
            DPIChanged?.Invoke(CurrentDpi, this);
        }

        public double GetScaleFactorFromVisual(Visual visual)
        {
            return VisualTreeHelper.GetDpi(visual).DpiScaleX;
        }
    }
}
