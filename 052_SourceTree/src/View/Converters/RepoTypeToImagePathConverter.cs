/*
 * Maps a numeric repository type to the path of its 16x16 icon in the Api UI assembly, and maps a
 * path string back to a type. Git, Mercurial and Subversion each have their own icon. Every other
 * type gets an unknown icon. The markup extension creates the converter inline.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Model;

    public class RepoTypeToImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // ToInt32 accepts an enum, an int or a numeric string, and a null value becomes 0
            // before the cast to RepoType.
            var type = (RepoType)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            switch (type)
            {
                case RepoType.Git:
                    return "/SourceTree.Api.Ui.Wpf;Component/Icons/git_16x16.png";
                case RepoType.Mercurial:
                    return "/SourceTree.Api.Ui.Wpf;Component/Icons/mercurial_16x16.png";
                case RepoType.Subversion:
                    return "/SourceTree.Api.Ui.Wpf;Component/Icons/svn_16x16.png";
                default:
                    // Any type other than the three listed, including None, gets the generic
                    // unknown icon.
                    return "/SourceTree.Api.Ui.Wpf;Component/Icons/unknown.png";
            }
        }

        /// <summary>
        /// Only strings are handled, and any other value gives UnsetValue.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string))
            {
                return DependencyProperty.UnsetValue;
            }

            var typeStr = (string)value;

            // Equals is an exact ordinal comparison with these short /Icons/ paths, so a string
            // must match one of them exactly to give a type.
            if (typeStr.Equals("/Icons/git_16x16.png"))
            {
                return RepoType.Git;
            }
            else if (typeStr.Equals("/Icons/mercurial_16x16.png"))
            {
                return RepoType.Mercurial;
            }
            else if (typeStr.Equals("/Icons/svn_16x16.png"))
            {
                return RepoType.Subversion;
            }
            else
            {
                // Any unrecognised path becomes None.
                return RepoType.None;
            }
        }
    }

    public class RepoTypeToImagePathConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new RepoTypeToImagePathConverter();
        }
    }
}
