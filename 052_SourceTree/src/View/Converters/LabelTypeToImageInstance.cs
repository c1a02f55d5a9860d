/*
 * Builds a 16 by 16 WPF Image for a label type, using LabelTypeToImagePathConverter to get the
 * icon path. ConvertBack takes the URI from a BitmapImage and passes it back through the same path
 * converter, so the two converters map types and paths the same way.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Data;
    using System.Windows.Markup;
    using System.Windows.Media.Imaging;
    using Model;

    public class LabelTypeToImageInstanceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A new path converter is created on every call. It holds no state, so this changes
            // nothing apart from the allocation.
            var converter = new LabelTypeToImagePathConverter();
           
            var res = (string)converter.Convert(value, targetType, parameter, culture);

            // The path is loaded as a relative URI. Each call creates a new Image element, because
            // a WPF element can belong to only one visual parent.
            return new System.Windows.Controls.Image
            {
                Source = new BitmapImage(new Uri(res, UriKind.Relative)),
                Width = 16,
                Height = 16
            };
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is BitmapImage))
            {
                return DependencyProperty.UnsetValue;
            }

            var typeStr = (BitmapImage)value;

            var converter = new LabelTypeToImagePathConverter();
            // OriginalString is the path exactly as given when the image was built, so the path
            // converter's exact comparison can find the label type.
            return converter.ConvertBack(typeStr.UriSource.OriginalString, targetType, parameter, culture);
        }
    }

    public class LabelTypeToImageInstanceConverterExtension : MarkupExtension
    {
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new LabelTypeToImageInstanceConverter();
        }
    }
}
