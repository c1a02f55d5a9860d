using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    /// <summary>
    /// A markup extension that creates a StringToBoolConverter, passing its IsReversed and
    /// UseHidden flags in that order to the converter's constructor.
    /// </summary>
    public class StringToBoolConverterExtension : MarkupExtension
    {
        public StringToBoolConverterExtension()
        {
        }

        /// <summary>
        /// Both flags are given together; the parameterless constructor leaves both false.
        /// </summary>
        public StringToBoolConverterExtension(bool isReversed, bool useHidden)
        {
            IsReversed = isReversed;
            UseHidden = useHidden;
        }

        [ConstructorArgument("isReversed")]
        public bool IsReversed { get; set; }

        /// <summary>
        /// Linked to the useHidden constructor parameter, so XAML can give it as the second
        /// positional argument.
        /// </summary>
        [ConstructorArgument("useHidden")]
        public bool UseHidden { get; set; }
        
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new StringToBoolConverter(IsReversed, UseHidden);
        }
    }
}
