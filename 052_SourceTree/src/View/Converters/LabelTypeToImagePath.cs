/*
 * Maps a numeric label type to a relative 16x16 icon path and maps those same paths back to types.
 * Convert and ConvertBack use the same five strings, so a listed type survives a round trip. Both
 * LabelTypeToImageInstanceConverter and the markup extension use this converter.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Model;

    public class LabelTypeToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToInt32 accepts an enum, an int or a numeric string, and a null value becomes 0.
            var type = (LabelType)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);

            switch (type)
            {
                case LabelType.Branch:
                    return "/Icons/arrow-branch-shadowless16x16.png";
                case LabelType.Tag:
                    return "/Icons/tag-label-blue-shadowless16x16.png";
                case LabelType.Bookmark:
                    return "/Icons/book-open-bookmark_16x16.png";
                case LabelType.RemoteBranch:
                    return "/Icons/remote-branch-shadowless16x16.png";
                case LabelType.PatchQueue:
                    return "/Icons/tag-label-grey-shadowless16x16.png";
                default:
                    // Any type not listed, including Other, gets the transparent placeholder.
                    // ConvertBack turns that placeholder into Other.
                    return "/Icons/transparent16x16.png";
            }
        }

        /// <summary>
        /// Only strings are handled, and any other value gives UnsetValue. The comparison is
        /// ordinal and exact, so a path with a different case or prefix does not match.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DependencyProperty.UnsetValue;
            }

            var str = (string)value;

            if (str.Equals("/Icons/arrow-branch-shadowless16x16.png"))
            {
                return LabelType.Branch;
            }
            else if (str.Equals("/Icons/tag-label-blue-shadowless16x16.png"))
            {
                return LabelType.Tag;
            }
            else if (str.Equals("/Icons/book-open-bookmark_16x16.png"))
            {
                return LabelType.Bookmark;
            }
            else if (str.Equals("/Icons/remote-branch-shadowless16x16.png"))
            {
                return LabelType.RemoteBranch;
            }
            else if (str.Equals("/Icons/tag-label-grey-shadowless16x16.png"))
            {
                return LabelType.PatchQueue;
            }
            else
            {
                // Any string that is not one of the five icon paths becomes Other.
                return LabelType.Other;
            }
        }
    }

    public class LabelTypeToImagePathConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new LabelTypeToImagePathConverter();
        }
    }
}
