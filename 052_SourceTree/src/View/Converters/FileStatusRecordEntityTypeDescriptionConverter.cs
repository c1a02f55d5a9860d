/*
 * Turns a file status entity type into a group heading. Staged and StagedModifiedWorkingDir become
 * "Staged files", WorkingDir and Unknown become "Unstaged files", and any other defined member
 * becomes an empty string. ConvertBack maps the two headings to the Any and WorkingDirOrUnknown
 * members instead of the member that produced them.
 */
using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;
using SourceTree.Model;

namespace SourceTree.View.Converters
{
    public class FileStatusRecordEntityTypeDescriptionConverter : IValueConverter
    {
        public FileStatusRecordEntityTypeDescriptionConverter()
        {            
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Undefined values give UnsetValue; value must be non-null because GetType is called
            // on it.
            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;
            
            var fileStatusRecord = (FileStatusRecord.FileStatusEntityType)value;
            if (fileStatusRecord == FileStatusRecord.FileStatusEntityType.Staged ||
                fileStatusRecord == FileStatusRecord.FileStatusEntityType.StagedModifiedWorkingDir)
                return "Staged files";
            
            if (fileStatusRecord == FileStatusRecord.FileStatusEntityType.WorkingDir ||
                fileStatusRecord == FileStatusRecord.FileStatusEntityType.Unknown)
                return "Unstaged files";
            
            // Other defined members get an empty heading instead of UnsetValue.
            return "";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Non-string input, including null, gives UnsetValue.
            if (!(value is string))
                return DependencyProperty.UnsetValue;

            var stringValue = (string)value;
            // string.Equals is ordinal and case-sensitive here, so only the exact heading text
            // matches; any other text gives UnsetValue.
            if (stringValue.Equals("Staged files"))
                return FileStatusRecord.FileStatusEntityType.Any;
            if (stringValue.Equals("Unstaged files"))
                return FileStatusRecord.FileStatusEntityType.WorkingDirOrUnknown;
            return DependencyProperty.UnsetValue;
        }
    }
}
