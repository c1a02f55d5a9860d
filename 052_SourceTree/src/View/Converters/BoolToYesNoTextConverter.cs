/*
 * Turns a bool into the localised Yes or No label for display, with IsReversed inverting the
 * choice, and turns the Yes label back into true.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SourceTree.Localisation;

namespace SourceTree.View.Converters
{
    public class BoolToYesNoTextConverter : IValueConverter
    {
        public BoolToYesNoTextConverter(bool isReversed)
        {
            this.IsReversed = isReversed;
        }

        public bool IsReversed { get; set; }
        
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Null or any non-bool value counts as false, so it shows No, or Yes when reversed.
            bool boolValue = (value as bool?) ?? false;

            if (this.IsReversed)
            {
                boolValue = !boolValue;
            }
            if (boolValue)
            {
                return Labels.Yes;
            }
            else
            {
                return Labels.No;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (!(value is string)) return DependencyProperty.UnsetValue;

            var stringValue = value as string;
            // Only a string equal to the Yes label gives true; the No label and every other string
            // give false.
            if (Labels.Yes.Equals(stringValue))
            {
                return true;
            }

            return false;
        }
    }
}
