/*
 * Makes an element visible only when every bound value is a bool with the expected value. This is
 * a multi-binding form of a bool-to-visibility converter. IsReversed makes false the required
 * value, and UseHidden chooses Hidden over Collapsed. The markup extension passes both flags to
 * the converter's constructor.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class MultiBoolToVisibilityConverter : IMultiValueConverter
    {
        public MultiBoolToVisibilityConverter(bool isReversed, bool useHidden)
        {
            this.IsReversed = isReversed;
            this.UseHidden = useHidden;
        }

        public bool IsReversed { get; set; }

        public bool UseHidden { get; set; }

        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture)
        {
            foreach (var v in values)
            {
                // The first value that is not a bool, or that equals IsReversed, hides the
                // element. Example: with IsReversed false, [true, true] gives Visible, while
                // [true, null] or [true, false] gives Collapsed. With IsReversed true, all values
                // must be false.
                if (!(v is bool) || (bool)v == this.IsReversed)
                {
                    return this.UseHidden ? Visibility.Hidden : Visibility.Collapsed;
                }
            }

            // An empty values array never enters the loop, so it gives Visible.
            return Visibility.Visible;
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture)
        {
            // The converter works in one direction only, so a two-way binding throws here.
            throw new NotSupportedException();
        }
    }

    public class MultiBoolToVisibilityConverterExtension : MarkupExtension
    {
        /// <summary>
        /// Both flags default to false, which means all values must be true and a hidden element
        /// collapses.
        /// </summary>
        public MultiBoolToVisibilityConverterExtension()
        {
            this.IsReversed = false;
            this.UseHidden = false;
        }

        public MultiBoolToVisibilityConverterExtension(bool isReversed, bool useHidden)
        {
            this.IsReversed = isReversed;
            this.UseHidden = useHidden;
        }

        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        [ConstructorArgument("useHidden")]
        public bool UseHidden { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new MultiBoolToVisibilityConverter(this.IsReversed, this.UseHidden);
        }
    }
}
