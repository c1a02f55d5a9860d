/*
 * Maps a bool to a Visibility for WPF bindings: true shows the element, false gives FalseState,
 * and IsReversed swaps which bool shows it. The public markup extension takes IsReversed and
 * FalseState from XAML and gives them to a new converter in ProvideValue.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    class BoolToVisibilityConverter : IValueConverter
    {
        public bool             IsReversed
        {
            get; set;
        }
        /// <summary>
        /// The Visibility used when the element should not show; Collapsed removes it from layout,
        /// while Hidden keeps its space.
        /// </summary>
        public Visibility       FalseState
        {
            get; set;
        } = Visibility.Collapsed;


        public BoolToVisibilityConverter(bool isReversed, Visibility falseState)
        {
            IsReversed      = isReversed;
            FalseState      = falseState;
        }
        /// <summary>
        /// FalseState keeps its Collapsed initializer here.
        /// </summary>
        public BoolToVisibilityConverter()
        {
            IsReversed      = false;
        }

        public object   Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Input that is not a bool, including null, returns UnsetValue, so the binding falls
            // back to its fallback or default value.
            if (!(value is bool bn))
                return DependencyProperty.UnsetValue;

            // Example: with IsReversed true, false gives Visible and true gives FalseState.
            return IsReversed ? (bn == false 
                ? Visibility.Visible 
                : FalseState) : (bn
                    ? Visibility.Visible
                    : FalseState);
        }
        public object   ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Visibility nv))
                return DependencyProperty.UnsetValue;

            // Visible maps to true, and both Hidden and Collapsed map to false; IsReversed is not
            // consulted in this direction.
            return nv == Visibility.Visible ? true : false;
        }
    }

    public class BoolToVisibilityConverterExtension : MarkupExtension
    {
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }
        
        /// <summary>
        /// Defaults to Collapsed when XAML gives only isReversed.
        /// </summary>
        [ConstructorArgument("falseState")]
        public Visibility FalseState { get; set; } = Visibility.Collapsed;

        public BoolToVisibilityConverterExtension()
        {
            IsReversed = false;
        }

        public BoolToVisibilityConverterExtension(bool isReversed)
        {
            IsReversed = isReversed;
        }

        public BoolToVisibilityConverterExtension(bool isReversed, Visibility falseState)
        {
            IsReversed = isReversed;
            FalseState = falseState;
        }
        
        /// <summary>
        /// Each call builds a new converter from the property values at that moment.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BoolToVisibilityConverter(IsReversed, FalseState);
        }
    }
}
