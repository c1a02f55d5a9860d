/*
 * Chooses a Visibility by whether the bound value is null, with the converter parameter naming the
 * visibility to use in one of the two cases. The converter has no markup extension. It must be
 * declared as a resource, where IsReversed can be set as a property.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;

    public class NullVisibilityConverter : IValueConverter
    {
        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string OutputForNotNull = parameter as string;
            Visibility result;
            // The parameter is parsed as a Visibility name, ignoring case. A missing or unparsable
            // parameter falls back to Collapsed.
            if (!Enum.TryParse<Visibility>(OutputForNotNull, true, out result))
                result = Visibility.Collapsed;

            Visibility resultForIsNull = Visibility.Visible;
            // Without reversal, a null value gets the parameter's visibility and a non-null value
            // gets Visible. For example, the parameter "hidden" gives Hidden for null and Visible
            // for an object. IsReversed swaps the two results.
            if (IsReversed)
            {
                var tmp = resultForIsNull;
                resultForIsNull = result;
                result = tmp;
            }

            return value == null ? result : resultForIsNull;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }

}
