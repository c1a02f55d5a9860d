/*
 * Chooses a status icon for each update state, as a pack URI string into the theme assembly's
 * file-status icons, for one-way WPF bindings.
 */
using System;
using System.Globalization;
using System.Windows.Data;
using Sourcetree.Installer.Squirrel.UI.ViewModel.Preferences;

namespace Sourcetree.Installer.Squirrel.UI.View.Converters
{
    public class UpdateStateToIconConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Unboxing to the enum means a value of any other type throws, and so does null.
            UpdatingState updateState = (UpdatingState)value;
            switch (updateState)
            {
                case UpdatingState.Checking:
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/unknown.tiff";
                case UpdatingState.Downloading:
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/modified.tiff";
                case UpdatingState.UpdateAvailable:
                    return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/conflicted.tiff";
            }

            // UpToDate, Updated and Undefined all fall through to here and get the resolved icon.
            return "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/resolved.tiff";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Conversion back is not supported, so only one-way bindings make sense.
            return null;
        }
    }
}
