/*
 * A markup extension that lets XAML create an EnumToBoolConverter inline and pass IsReversed to
 * it, false unless given.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class EnumToBoolConverterExtension : MarkupExtension
    {
        public EnumToBoolConverterExtension()
        {            
            IsReversed = false;
        }

        public EnumToBoolConverterExtension(bool isReversed)
        {
            IsReversed = isReversed;
        }
        
        /// <summary>
        /// Linked to the isReversed constructor parameter, so XAML can give it positionally.
        /// </summary>
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumToBoolConverter(IsReversed);
        }
    }
}
