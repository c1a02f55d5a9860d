/*
 * A markup extension that lets XAML use a DrawingColorToMediaColorConverter inline; it returns a
 * new converter on each ProvideValue call.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class DrawingColorToMediaColorConverterExtension : MarkupExtension
    {
        public DrawingColorToMediaColorConverterExtension()
        {            
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new DrawingColorToMediaColorConverter();
        }
    }
}
