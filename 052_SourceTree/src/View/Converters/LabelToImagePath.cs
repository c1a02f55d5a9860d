/*
 * Chooses a small icon pack URI for a log label based on its type. The icon resolution follows the
 * main window's DPI. ConvertBack compares a string exactly against fixed paths and builds a
 * LogLabel that has only a type. The markup extension creates the converter inline from XAML.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;
using SourceTree.Model;
using SourceTree.UI.Theme.Wpf.Controls;

namespace SourceTree.View.Converters
{
    using System.Windows.Data;

    public class LabelToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var label = value as LogLabel;
            // A null label or a label of an unlisted type gets this relative path unchanged, with
            // no resolution suffix.
            var packIcon = "Icons/transparent16x16.png";
            var packResolution = "1x";

            if (label != null)
            {
                // Branch and RemoteBranch share the branch icon, and Tag and PatchQueue share the
                // tag icon. Each path has a {0} slot for the resolution.
                switch (label.Type)
                {
                    case LabelType.Branch:
                        packIcon = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/branch_small@{0}.png";
                        break;
                    case LabelType.Tag:
                        packIcon = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/tag_small@{0}.png";
                        break;
                    case LabelType.Bookmark:
                        packIcon = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/bookmark_small@{0}.png";
                        break;
                    case LabelType.RemoteBranch:
                        packIcon = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/branch_small@{0}.png";
                        break;
                    case LabelType.PatchQueue:
                        packIcon = "pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/tag_small@{0}.png";
                        break;

                    default:
                        // This returns before the DPI check, so string.Format never runs on the
                        // transparent path.
                        return packIcon;
                }

                // The DPI is read only when the main window is a PerMonitorDpiWindow. Otherwise
                // the 1x image is used.
                var window = Application.Current.MainWindow as PerMonitorDpiWindow;

                if (window != null)
                {
                    packResolution = window.CurrentDpi > 96 ? "2x" : "1x";
                }

                return string.Format(packIcon, packResolution);
            }
            else
            {
                return packIcon;
            }
        }

        /// <summary>
        /// Only strings are handled, and any other value gives UnsetValue. Each match returns a new
        /// LogLabel with an empty name, the matching type and null for the last two arguments.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DependencyProperty.UnsetValue;
            }

            var str = (string)value;

            if (str.Equals("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/branch_small_dark@1x.png"))
            {
                return new LogLabel(string.Empty, LabelType.Branch, null, null);
            }
            else if (str.Equals("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/tag_small_dark@1.png"))
            {
                return new LogLabel(string.Empty, LabelType.Tag, null, null);
            }
            else if (str.Equals("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/bookmark_small_dark@png"))
            {
                return new LogLabel(string.Empty, LabelType.Bookmark, null, null);
            }
            else if (str.Equals("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/bookmark_small_dark@1x.png"))
            {
                return new LogLabel(string.Empty, LabelType.RemoteBranch, null, null);
            }
            else if (str.Equals("pack://application:,,,/SourceTree.UI.Theme.Wpf;Component/Icons/Log/tag_small_dark@1x.png"))
            {
                return new LogLabel(string.Empty, LabelType.PatchQueue, null, null);
            }
            else
            {
                // A string that matches none of the paths gives a label of type Other.
                return new LogLabel(string.Empty, LabelType.Other, null, null);
            }
        }
    }

    public class LabelToImagePathConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new LabelToImagePathConverter();
        }
    }
}
