/*
 * Maps a numeric flag to a WPF SelectionMode and back: nonzero gives Extended, zero gives Single,
 * and IsReversed swaps the two.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace SourceTree.View.Converters
{
    public class BoolToSelectionModeConverter : IValueConverter
    {
        public BoolToSelectionModeConverter(bool isReversed)
        {
            this.IsReversed = isReversed;
        }

        public bool IsReversed { get; set; }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Anything System.Convert can turn into an int is accepted; null becomes 0, so it
            // yields Single unless reversed, while 3 yields Extended.
            int intValue = System.Convert.ToInt32(value, CultureInfo.InvariantCulture);
            bool boolValue = intValue != 0;

            if (this.IsReversed)
                boolValue = !boolValue;

            if (boolValue)
                return SelectionMode.Extended;

            else
                return SelectionMode.Single;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // UnsetValue tells the binding to leave the bound source unchanged.
            if (!(value is SelectionMode)) return DependencyProperty.UnsetValue;

            bool boolValue = (SelectionMode) value == SelectionMode.Extended;
            if (this.IsReversed)
                boolValue = !boolValue;

            // Returns the int 1 or 0 rather than a bool, matching the numeric input Convert takes;
            // Multiple and Single both give 0 before any reversal.
            return boolValue ? 1 : 0;
        }
    }
}
