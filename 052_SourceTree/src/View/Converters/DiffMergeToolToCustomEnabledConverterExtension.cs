/*
 * A markup extension with no settings that lets XAML create a
 * DiffMergeToolToCustomEnabledConverter inline; each ProvideValue call returns a new instance.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class DiffMergeToolToCustomEnabledConverterExtension : MarkupExtension
    {
        public DiffMergeToolToCustomEnabledConverterExtension()
        {            
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DiffMergeToolToCustomEnabledConverter();
        }
    }
}
