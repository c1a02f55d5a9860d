/*
 * Lets XAML create a BoolToYesNoTextConverter inline with IsReversed passed through; each
 * evaluation of the extension builds a new converter.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class BoolToYesNoTextConverterExtension : MarkupExtension
    {
        public BoolToYesNoTextConverterExtension()
        {
        }

        public BoolToYesNoTextConverterExtension(bool isReversed)
        {
            this.IsReversed = isReversed;
        }
        
        /// <summary>
        /// Tells XAML writers that IsReversed maps back to the constructor parameter.
        /// </summary>
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BoolToYesNoTextConverter(this.IsReversed);
        }
    }
}
