/*
 * Converts a numeric file status into a pack URI for its status icon, and tries to turn such a URI
 * back into a status. Convert picks an icon folder from the current theme name, then a file name
 * from the status. It joins the two with string.Format. The one exception is the subrepo status,
 * which returns a fixed image from a different assembly. ConvertBack checks the end of the string
 * against fixed image paths, and any string it does not recognise becomes Unknown. The markup
 * extension lets XAML create the converter inline, without declaring it as a resource.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Model;
    using UI.Theme.Wpf.Theme;

    public class FileStatusToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // System.Convert.ToInt32 accepts a boxed enum, an int or a numeric string, then casts
            // the number to FileStatus. A null value becomes 0, and a number outside the enum's
            // values falls to the default branch below.
            var status = (FileStatus)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            // The {0} placeholder is filled with the icon file name at the end, so each case only
            // has to choose the name.
            var packRoot = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/{0}";
            var packIcon = "unknown.tiff";

            // This is a case-sensitive ordinal comparison, so only a theme named exactly "Dark"
            // switches to the FileStatus_Dark folder. Every other theme uses the default folder.
            if (ThemeService.Instance.CurrentTheme.Name == "Dark")
                packRoot = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus_Dark/{0}";

            switch (status)
            {
                case FileStatus.Modified:
                    packIcon = "modified.tiff";
                    break;
                case FileStatus.Added:
                    packIcon = "added.tiff";
                    break;
                case FileStatus.Deleted:
                    packIcon = "deleted.tiff";
                    break;
                case FileStatus.MergeConflicted:
                    packIcon = "conflicted.tiff";
                    break;
                // Clean and MergeResolved share one icon, so ConvertBack cannot tell them apart.
                case FileStatus.Clean:
                case FileStatus.MergeResolved:
                    packIcon = "resolved.tiff";
                    break;
                case FileStatus.Missing:
                    packIcon = "removed.tiff";
                    break;
                case FileStatus.Unknown:
                    packIcon = "unknown.tiff";
                    break;
                case FileStatus.Ignored:
                    packIcon = "ignored.tiff";
                    break;
                case FileStatus.Renamed:
                    packIcon = "renamed.tiff";
                    break;
                case FileStatus.SubrepoTrackedCommitChanged:
                    // This returns before string.Format runs, so the theme folder has no effect on
                    // this icon.
                    return "pack://application:,,,/SourceTree.Api.UI.Wpf;Component/Icons/database-medium.png";
                default:
                    packIcon = "unknown.tiff";
                    break;
            }

            return string.Format(packRoot, packIcon);
        }

        /// <summary>
        /// Only strings are handled, and anything else yields UnsetValue. The checks run in order
        /// and the first matching suffix wins. The resolved image maps to MergeResolved and never
        /// to Clean.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DependencyProperty.UnsetValue;
            }

            var str = (string)value;

            // EndsWith needs the whole pack URI to sit at the end of the string, so a longer
            // string is accepted only if it has that URI as a suffix.
            if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/modified@1x.png"))
            {
                return FileStatus.Modified;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/added@1x.png"))
            {
                return FileStatus.Added;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/deleted@1x.png"))
            {
                return FileStatus.Deleted;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/conflict@1x.png"))
            {
                return FileStatus.MergeConflicted;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/resolved@1x.png"))
            {
                return FileStatus.MergeResolved;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/removed@1x.png"))
            {
                return FileStatus.Missing;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/unknown@1x.png"))
            {
                return FileStatus.Unknown;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/ignored@1x.png"))
            {
                return FileStatus.Ignored;
            }
            else if (str.EndsWith("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/FileStatus/renamed@1x.png"))
            {
                return FileStatus.Renamed;
            }
            else if (str.EndsWith("/SourceTree.Api.UI.Wpf;Component/Icons/database-medium.png"))
            {
                return FileStatus.SubrepoTrackedCommitChanged;
            }
            else
            {
                // A string that matches no suffix becomes Unknown rather than UnsetValue, so the
                // binding source always receives a status.
                return FileStatus.Unknown;
            }
        }
    }

    /// <summary>
    /// Each time ProvideValue is called it returns a new converter. The converter holds no state,
    /// so instances need not be shared.
    /// </summary>
    public class FileStatusToImagePathConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileStatusToImagePathConverter();
        }
    }
}
