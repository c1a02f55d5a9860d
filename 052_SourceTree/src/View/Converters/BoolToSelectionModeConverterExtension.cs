/*
 * A XAML markup extension that creates a BoolToSelectionModeConverter and passes its IsReversed
 * flag to it, so a binding can declare the converter inline.
 */
using System;
using System.Windows.Controls;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class BoolToSelectionModeConverterExtension : MarkupExtension
    {
        public BoolToSelectionModeConverterExtension()
        {
        }

        public BoolToSelectionModeConverterExtension(bool isReversed)
        {
            IsReversed = isReversed;
        }

        /// <summary>
        /// ConstructorArgument links this property to the isReversed constructor parameter, so XAML
        /// writers can emit it positionally.
        /// </summary>
        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BoolToSelectionModeConverter(IsReversed);
        }
    }
}
