using System;
using System.Globalization;
using System.Windows.Data;
using SourceTree.Shared;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// True for the custom diff or merge tool, whose command and arguments the user enters.
    /// </summary>
    public class DiffMergeToolToCustomEnabledConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value is DiffMergeTool tool && tool == DiffMergeTool.Custom;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
