/*
 * A markup extension that lets XAML create an IsNullConverter inline and copies IsReversed onto
 * it.
 */
using System;
using System.Windows;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class IsNullConverterExtension : MarkupExtension
    {
        public IsNullConverterExtension()
        {
            
        }
        
        public IsNullConverterExtension(bool isReversed)
        {
            IsReversed = isReversed;
        }

        /// <summary>
        /// False by default, so the converter returns true for null unless XAML sets this.
        /// </summary>
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; } = false;

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each use gets its own converter, so setting IsReversed at one site does not affect
            // another.
            return new IsNullConverter {IsReversed = IsReversed};
        }
    }
}
