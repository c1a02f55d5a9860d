/*
 * A markup extension that creates a UrlToImageSourceConverter and passes FallbackImage to its
 * constructor, so XAML can name the fallback inline.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class UrlToImageSourceConverterExtension : MarkupExtension
    {
        public UrlToImageSourceConverterExtension()
        {
        }

        public UrlToImageSourceConverterExtension(string fallbackImage)
        {
            FallbackImage = fallbackImage;
        }
        
        /// <summary>
        /// Linked to the fallbackImage constructor parameter; it stays null when the parameterless
        /// constructor is used.
        /// </summary>
        [ConstructorArgument("fallbackImage")]
        public string FallbackImage { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new UrlToImageSourceConverter(FallbackImage);
        }
    }
}
