/*
 * Shows the current branch or bookmark in bold in the sidebar by mapping a numeric node type to a
 * FontWeight. ConvertBack is lossy. Bold always maps to CurrentBranch and every other weight maps
 * to Branch. The converter is internal, so XAML reaches it through the public markup extension.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;
    using Model;

    internal class SidebarTypeToFontWeightConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var type = (SidebarNodeType)System.Convert.ToInt32(value, CultureInfo.InvariantCulture);

            // Only CurrentBranch and CurrentBookmark are bold. Every other node type, and a null
            // value (which becomes 0), is Normal.
            switch (type)
            {
                case SidebarNodeType.CurrentBranch:
                case SidebarNodeType.CurrentBookmark:
                    return FontWeights.Bold;
                default:
                    return FontWeights.Normal;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is FontWeight))
            {
                return DependencyProperty.UnsetValue;
            }

            var weight = (FontWeight)value;

            // A CurrentBookmark node also converts to Bold, but the reverse direction gives
            // CurrentBranch because both types share the weight.
            if (FontWeights.Bold.Equals(weight))
            {
                return SidebarNodeType.CurrentBranch;
            }
            else
            {
                return SidebarNodeType.Branch;
            }
        }
    }

    public class SidebarTypeToFontWeightConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new SidebarTypeToFontWeightConverter();
        }
    }
}
