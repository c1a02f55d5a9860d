/*
 * Converts between a bound value and a bool by testing whether the value equals the converter
 * parameter, with an optional reversal. This is a radio-button style pattern. The markup extension
 * passes IsReversed to the converter's constructor, so XAML can set it positionally or by name.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class IntToBoolConverter : IValueConverter, IReversible
    {
        public IntToBoolConverter(bool isReversed)
        {
            this.IsReversed = isReversed;
        }

        public IntToBoolConverter()
        {
            this.IsReversed = false;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringVal = parameter as string;

            // The parameter has to be a string, and without one the binding gets UnsetValue.
            if (stringVal == null)
            {
                return DependencyProperty.UnsetValue;
            }
            else if (this.IsReversed)
            {
                return !parameter.Equals(value);
            }
            else
            {
                // parameter.Equals(value) is string equality, so it is true only when the value is
                // a string with the same characters. For example, parameter "2" with value "2"
                // gives true.
                return parameter.Equals(value);
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var stringVal = parameter as string;

            // An unchecked state (boxed false) leaves the source unchanged. A null value would
            // reach value.Equals and throw.
            if (stringVal == null || value.Equals(false))
            {
                return DependencyProperty.UnsetValue;
            }
            else
            {
                // bool.Parse reads value.ToString(), so true or "True" writes the parameter back
                // and "False" writes -1. A string that is not a bool name throws FormatException.
                return bool.Parse(value.ToString()) ? parameter : (object)(-1);
            }
        }

        public bool IsReversed { get; private set; }
    }

    public class IntToBoolConverterExtension : MarkupExtension
    {
        public IntToBoolConverterExtension()
        {
            this.IsReversed = false;
        }

        public IntToBoolConverterExtension(bool isReversed)
        {
            this.IsReversed = isReversed;
        }

        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        /// <summary>
        /// The extension's IsReversed value is copied into the new converter, and the converter's
        /// IsReversed cannot change after that.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new IntToBoolConverter(this.IsReversed);
        }
    }
}
