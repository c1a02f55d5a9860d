/*
 * A markup extension that creates a TitleToAutomationIdConverter and copies its Format onto it, so
 * XAML can pick the format string inline.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
    public class TitleToAutomationIdConverterExtension : MarkupExtension
    {
        public string Format { get; set; } = "Confirmation:{0}";

        public TitleToAutomationIdConverterExtension()
        {
            
        }
        
        /// <summary>
        /// Runs the parameterless constructor first, then replaces the default Format with the
        /// given value, null included.
        /// </summary>
        public TitleToAutomationIdConverterExtension(string format) : this()
        {
            Format = format;
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // The converter is built fresh on each call, so later changes to Format do not reach
            // converters already made.
            return new TitleToAutomationIdConverter
            {
                Format = Format
            };
        }
    }
}
