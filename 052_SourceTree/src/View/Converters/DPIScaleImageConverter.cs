using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// Loads an icon in the resolution of the screen: a path ending "@1x" is read as "@2x" on screens
    /// scaled by one and a half or more. A theme image also takes the dark theme's "_Dark" folder.
    /// </summary>
    public class DPIScaleImageConverter : IValueConverter
    {
        public DPIScaleImageConverter(bool themeImage)
        {
            ThemeImage = themeImage;
        }

        public bool ThemeImage { get; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string path) || string.IsNullOrWhiteSpace(path))
                return null;
            var window = Application.Current?.MainWindow;
            double scale = window != null ? VisualTreeHelper.GetDpi(window).DpiScaleX : 1.0;
            if (scale >= 1.5)
                path = path.Replace("@1x.", "@2x.");
            if (ThemeImage && SourceTree.UI.Theme.Wpf.Theme.ThemeService.Instance?.CurrentTheme is SourceTree.UI.Theme.Wpf.Theme.DarkTheme)
                path = path.Replace("/Icons/FileStatus/", "/Icons/FileStatus_Dark/");
            return new BitmapImage(new Uri(path, UriKind.RelativeOrAbsolute));
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
