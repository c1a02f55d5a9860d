/*
 * Gives XAML an inline DPIScaleImageConverter through a markup extension; each ProvideValue call
 * builds a new converter carrying the ThemeImage flag.
 */
using System;
using System.Windows.Markup;

namespace SourceTree.View.Converters
{
	public class DPIScaleImageConverterExtension : MarkupExtension
	{
		public DPIScaleImageConverterExtension()
		{
			ThemeImage = false;
		}

		public DPIScaleImageConverterExtension(bool themeImage)
		{
			ThemeImage = themeImage;
		}

		/// <summary>
		/// Ties the property to the constructor parameter, so XAML can write it as a positional
		/// argument.
		/// </summary>
		[ConstructorArgument("themeImage")]
		public bool ThemeImage { get; set; }


		public override object ProvideValue(IServiceProvider serviceProvider)
		{
			return new DPIScaleImageConverter(ThemeImage);
		}
	}
}
