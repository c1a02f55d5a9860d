/*
 * Maps a number to a Visibility, where nonzero means visible, and maps a Visibility back to 1 or
 * 0. Two flags change the result. IsReversed flips the test, and UseHidden chooses Hidden instead
 * of Collapsed for the not-visible result. The markup extension passes both flags to the
 * converter's constructor.
 */
namespace SourceTree.View.Converters
{
    using System;
    using System.Globalization;
    using System.Windows;
    using System.Windows.Data;
    using System.Windows.Markup;

    public class IntToVisibilityConverter : IValueConverter
    {
        public IntToVisibilityConverter(bool isReversed, bool useHidden)
        {
            this.IsReversed = isReversed;
            this.UseHidden = useHidden;
        }

        public bool IsReversed { get; set; }

        public bool UseHidden { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var intVal = 0;

            // A value that cannot be converted, such as "abc", throws. The exception is caught and
            // intVal stays 0, so the value is treated as zero rather than failing the binding.
            try
            {
                intVal = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            } 
            catch (Exception)
            {
                // fail silently
            }

            // Example: the value "3" becomes 3, which gives true and so Visible. With IsReversed
            // set, the same value gives Collapsed, or Hidden when UseHidden is true.
            var val = intVal != 0;

            if (this.IsReversed)
            {
                val = !val;
            }

            if (val)
            {
                return Visibility.Visible;
            }
            else if (this.UseHidden)
            {
                return Visibility.Hidden;
            }
            else
            {
                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only Visible counts as visible, so Hidden and Collapsed both return 0. With IsReversed
        /// set, Visible returns 0 and both other states return 1.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is Visibility))
            {
                return DependencyProperty.UnsetValue;
            }

            var visibility = (Visibility)value;

            var isVisible = visibility == Visibility.Visible;

            if (this.IsReversed)
            {
                isVisible = !isVisible;
            }

            return isVisible ? 1 : 0;
        }
    }

    public class IntToVisibilityConverterExtension : MarkupExtension
    {
        /// <summary>
        /// The parameterless constructor leaves both flags false, which gives plain
        /// nonzero-is-visible with Collapsed.
        /// </summary>
        public IntToVisibilityConverterExtension()
        {
        }

        public IntToVisibilityConverterExtension(bool isReversed, bool useHidden)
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
            return new IntToVisibilityConverter(this.IsReversed, this.UseHidden);
        }
    }
}
