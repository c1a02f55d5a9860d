/*
 * Compares a bound enum value with the member named in the ConverterParameter string and returns a
 * bool, negated when IsReversed is set. ConvertBack parses that name into the target enum only
 * when the bool is true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SourceTree.View.Converters
{
    public class EnumToBoolConverter : IValueConverter
    {
        public EnumToBoolConverter(bool isReversed)
        {
            IsReversed = isReversed;
        }
        public bool IsReversed
        {
            get; set;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringParameter = parameter as string;

            if (stringParameter == null)
                return DependencyProperty.UnsetValue;

            // Values with no named member, such as an undefined integer cast to the enum, give
            // UnsetValue; value must be non-null because GetType is called on it.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // Example: value Mode.B with parameter "B" parses to Mode.B and returns true, or false
            // with IsReversed. A name that matches no member makes Enum.Parse throw.
            var parameterValue = Enum.Parse(value.GetType(), stringParameter);

            return IsReversed
                ? !parameterValue.Equals(value)
                : parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringParameter = parameter as string;

            // A false input returns UnsetValue, so only a true input produces an enum value;
            // IsReversed is not applied here.
            if (stringParameter == null || value.Equals(false))
                return DependencyProperty.UnsetValue;

            return Enum.Parse(targetType, stringParameter);
        }
    }
}
