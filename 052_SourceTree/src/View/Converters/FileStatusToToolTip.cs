/*
 * Turns a numeric file status into a localised tooltip label, and turns a label string back into a
 * status. Both directions read the same Localisation.Labels properties, so the text depends on the
 * current UI language. The markup extension gives XAML an inline way to create the converter.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Model;

    public class FileStatusToToolTipConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToInt32 accepts an enum, an int or a numeric string, and a null value becomes 0
            // before the cast to FileStatus.
            var status = (FileStatus)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);

            switch (status)
            {
                case FileStatus.Clean:
                    return Localisation.Labels.StatusClean;
                case FileStatus.Modified:
                    return Localisation.Labels.StatusModified;
                case FileStatus.Added:
                    return Localisation.Labels.StatusAdded;
                case FileStatus.Deleted:
                    // Deleted is shown with the StatusRemoved label and MergeResolved with
                    // StatusMerged. ConvertBack reverses these two pairs in the same way.
                    return Localisation.Labels.StatusRemoved;
                case FileStatus.MergeConflicted:
                    return Localisation.Labels.StatusConflicted;
                case FileStatus.MergeResolved:
                    return Localisation.Labels.StatusMerged;
                case FileStatus.Missing:
                    return Localisation.Labels.StatusMissing;
                case FileStatus.Unknown:
                    return Localisation.Labels.StatusUnknown;
                case FileStatus.Ignored:
                    return Localisation.Labels.StatusIgnored;
                case FileStatus.Renamed:
                    return Localisation.Labels.StatusRenamed;
                case FileStatus.SubrepoTrackedCommitChanged:
                    return Localisation.Labels.StatusSubrepoChanged;
                default:
                    // A number that is not one of the listed statuses gets an empty tooltip, not
                    // the Unknown label.
                    return string.Empty;
            }
        }

        /// <summary>
        /// Only strings are handled, and any other value gives UnsetValue. The label comparisons
        /// run in order, so if two labels have the same text in some language, the earlier status
        /// wins.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DependencyProperty.UnsetValue;
            }

            var str = (string)value;

            // string.Equals is ordinal and case-sensitive here. The tooltip must therefore match
            // the current language's label exactly, so text from another language falls through to
            // Unknown.
            if (str.Equals(Localisation.Labels.StatusClean))
            {
                return FileStatus.Clean;
            }
            else if (str.Equals(Localisation.Labels.StatusModified))
            {
                return FileStatus.Modified;
            }
            else if (str.Equals(Localisation.Labels.StatusAdded))
            {
                return FileStatus.Added;
            }
            else if (str.Equals(Localisation.Labels.StatusRemoved))
            {
                return FileStatus.Deleted;
            }
            else if (str.Equals(Localisation.Labels.StatusConflicted))
            {
                return FileStatus.MergeConflicted;
            }
            else if (str.Equals(Localisation.Labels.StatusMerged))
            {
                return FileStatus.MergeResolved;
            }
            else if (str.Equals(Localisation.Labels.StatusMissing))
            {
                return FileStatus.Missing;
            }
            else if (str.Equals(Localisation.Labels.StatusUnknown))
            {
                return FileStatus.Unknown;
            }
            else if (str.Equals(Localisation.Labels.StatusIgnored))
            {
                return FileStatus.Ignored;
            }
            else if (str.Equals(Localisation.Labels.StatusRenamed))
            {
                return FileStatus.Renamed;
            }
            else if (str.Equals(Localisation.Labels.StatusSubrepoChanged))
            {
                return FileStatus.SubrepoTrackedCommitChanged;
            }
            else
            {
                // Unmatched text becomes Unknown instead of UnsetValue.
                return FileStatus.Unknown;
            }
        }
    }

    /// <summary>
    /// Every call to ProvideValue returns a new converter.
    /// </summary>
    public class FileStatusToToolTipConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileStatusToToolTipConverter();
        }
    }
}
