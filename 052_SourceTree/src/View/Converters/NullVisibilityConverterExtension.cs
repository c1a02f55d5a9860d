/*
 * A markup extension that creates a NullVisibilityConverter for XAML and sets IsReversed on it
 * from the constructor argument or property.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class NullVisibilityConverterExtension : MarkupExtension
    {
        public NullVisibilityConverterExtension()
        {
        }

        public NullVisibilityConverterExtension(bool isReversed)
        {
            IsReversed = isReversed;
        }

        /// <summary>
        /// Linked to the isReversed constructor parameter; it stays false with the parameterless
        /// constructor.
        /// </summary>
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; } = false;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullVisibilityConverter {IsReversed = IsReversed};
        }
    }
}
