/*
 * A markup extension with no settings that lets XAML create a
 * FileStatusRecordEntityTypeDescriptionConverter inline, with a new instance from each
 * ProvideValue call.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class FileStatusRecordEntityTypeDescriptionConverterExtension : MarkupExtension
    {
        public FileStatusRecordEntityTypeDescriptionConverterExtension()
        {            
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileStatusRecordEntityTypeDescriptionConverter();
        }
    }
}
