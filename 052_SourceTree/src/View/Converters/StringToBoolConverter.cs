/*
 * Maps whether a value is a non-empty string to a bool or, for a Visibility target, to a
 * visibility, and maps back to an empty string or null.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// True (or Visible) for a non-empty string; IsReversed swaps the answer and UseHidden hides instead
    /// of collapsing.
    /// </summary>
    public class StringToBoolConverter : IValueConverter
    {
        public StringToBoolConverter(bool isReversed, bool useHidden)
        {
            IsReversed = isReversed;
            UseHidden = useHidden;
        }

        public bool IsReversed { get; set; }

        public bool UseHidden { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null and anything that is not a string count as empty.
            bool set = !string.IsNullOrEmpty(value as string);
            if (IsReversed)
                set = !set;
            if (targetType == typeof(Visibility))
                return set ? Visibility.Visible : UseHidden ? Visibility.Hidden : Visibility.Collapsed;
            return set;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Visible or true map back to an empty string and everything else to null; IsReversed
            // plays no part in this direction.
            bool set = value is Visibility visibility ? visibility == Visibility.Visible : value is bool b && b;
            return set ? string.Empty : null;
        }
    }
}
