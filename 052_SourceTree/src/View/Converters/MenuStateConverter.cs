/*
 * Supplies WPF value converters and the markup extensions that let XAML create them with
 * constructor arguments. Each extension's ProvideValue returns a new converter, passing along its
 * IsReversed and UseHidden settings where it has them, and ConstructorArgument ties those
 * properties to the positional arguments written in XAML. The visibility converters shown here
 * share one rule: a passing test gives Visible, IsReversed inverts the test, and a failing test
 * gives Hidden when UseHidden is set and Collapsed otherwise, so the element keeps or gives up its
 * layout space. The URL converter turns a path into a bitmap image and works in one direction
 * only.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using Microsoft.Extensions.Logging;


namespace SourceTree.View.Converters {
	public class SidebarTypeHighlightToVisibilityConverterExtension : System.Windows.Markup.MarkupExtension {
		public SidebarTypeHighlightToVisibilityConverterExtension () { }

		/// <summary>
		/// XAML uses this overload when both positional arguments are given; the parameterless
		/// constructor leaves both flags false.
		/// </summary>
		public SidebarTypeHighlightToVisibilityConverterExtension ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		[System.Windows.Markup.ConstructorArgument ( "isReversed" )]
		public bool IsReversed { get; set; }

		[System.Windows.Markup.ConstructorArgument ( "useHidden" )]
		public bool UseHidden { get; set; }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new SidebarTypeHighlightToVisibilityConverter ( IsReversed, UseHidden );
		}
	}

	public class SidebarTypeToVisibilityConverterExtension : System.Windows.Markup.MarkupExtension {
		public SidebarTypeToVisibilityConverterExtension () { }

		public SidebarTypeToVisibilityConverterExtension ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		[System.Windows.Markup.ConstructorArgument ( "isReversed" )]
		public bool IsReversed { get; set; }

		[System.Windows.Markup.ConstructorArgument ( "useHidden" )]
		public bool UseHidden { get; set; }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new SidebarTypeToVisibilityConverter ( IsReversed, UseHidden );
		}
	}

	public class SidebarTypeToImagePathConverterExtension : System.Windows.Markup.MarkupExtension {
		public SidebarTypeToImagePathConverterExtension () { }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new SidebarTypeToImagePathConverter ();
		}
	}

	public class SshTypeIsPuttyToVisibilityConverter : System.Windows.Data.IValueConverter {
		public SshTypeIsPuttyToVisibilityConverter ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		public bool IsReversed { get; set; }

		public bool UseHidden { get; set; }

		public object Convert ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			// The bound value may be an enum or a number; it is converted to Int32 with the
			// invariant culture and cast back to SSHClient, so both forms compare alike.
			var client = ( Shared.SSHClient ) System.Convert.ToInt32 ( value, System.Globalization.CultureInfo.InvariantCulture );

			var set = client == Shared.SSHClient.PuTTY;

			// Example: with IsReversed true and an OpenSSH value, set goes from false to true and
			// the element is shown.
			if ( IsReversed )
				set = !set;
			if ( set ) return System.Windows.Visibility.Visible;

			return UseHidden ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Collapsed;
		}

		public object ConvertBack ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			// Anything that is not a Visibility leaves the source unchanged by returning
			// UnsetValue.
			if ( !( value is System.Windows.Visibility ) ) return System.Windows.DependencyProperty.UnsetValue;

			var set = ( System.Windows.Visibility ) value == System.Windows.Visibility.Visible;

			if ( IsReversed )
				set = !set;
			// Hidden and Collapsed both map to OpenSSH, so the round trip only tells visible apart
			// from not visible.
			return set ? Shared.SSHClient.PuTTY : Shared.SSHClient.OpenSSH;
		}
	}

	public class SshTypeIsPuttyToVisibilityConverterExtension : System.Windows.Markup.MarkupExtension {
		public SshTypeIsPuttyToVisibilityConverterExtension () { }

		public SshTypeIsPuttyToVisibilityConverterExtension ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		[System.Windows.Markup.ConstructorArgument ( "isReversed" )]
		public bool IsReversed { get; set; }

		[System.Windows.Markup.ConstructorArgument ( "useHidden" )]
		public bool UseHidden { get; set; }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new SshTypeIsPuttyToVisibilityConverter ( IsReversed, UseHidden );
		}
	}

	public class StringToVisibilityConverterExtension : System.Windows.Markup.MarkupExtension {
		public StringToVisibilityConverterExtension () { }

		public StringToVisibilityConverterExtension ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		[System.Windows.Markup.ConstructorArgument ( "isReversed" )]
		public bool IsReversed { get; set; }

		[System.Windows.Markup.ConstructorArgument ( "useHidden" )]
		public bool UseHidden { get; set; }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new StringToVisibilityConverter ( IsReversed, UseHidden );
		}
	}

	public class StringToVisibilityConverter : System.Windows.Data.IValueConverter {
		public StringToVisibilityConverter ( bool isReversed, bool useHidden ) {
			IsReversed = isReversed;
			UseHidden = useHidden;
		}

		public bool IsReversed { get; set; }

		public bool UseHidden { get; set; }

		public object Convert ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			// Null becomes an empty string here, so a missing value fails the emptiness test
			// below.
			var set = System.Convert.ToString ( value, System.Globalization.CultureInfo.InvariantCulture );
			var hasValue = !string.IsNullOrEmpty ( set );

			// A parameter replaces the emptiness test with an exact, case-sensitive match; for
			// example, value "main" with parameter "main" is Visible, while value "Main" is not.
			if ( parameter != null ) {
				var parameterString = parameter.ToString ();

				hasValue = parameterString.Equals ( set );
			}

			if ( IsReversed )
				hasValue = !hasValue;
			if ( hasValue ) return System.Windows.Visibility.Visible;

			return UseHidden ? System.Windows.Visibility.Hidden : System.Windows.Visibility.Collapsed;
		}

		public object ConvertBack ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			if ( !( value is System.Windows.Visibility ) ) return System.Windows.DependencyProperty.UnsetValue;

			var set = ( System.Windows.Visibility ) value == System.Windows.Visibility.Visible;

			if ( IsReversed )
				set = !set;
			// Visible gives an empty string and any other state gives null; neither restores the
			// original text.
			return set ? string.Empty : null;
		}
	}

	public class TreeViewItemLevelToIndentConverterExtension : System.Windows.Markup.MarkupExtension {
		public TreeViewItemLevelToIndentConverterExtension () { }

		public override object ProvideValue ( IServiceProvider serviceProvider ) {
			return new TreeViewItemLevelToIndentConverter ();
		}
	}

	public class UrlToImageSourceConverter : System.Windows.Data.IValueConverter {
		public string FallbackImage { get; set; }

		public UrlToImageSourceConverter ( string fallbackImage ) {
			FallbackImage = fallbackImage;
		}

		static readonly Microsoft.Extensions.Logging.ILogger Logger = Logging.ApplicationLogging.GetLogger ( typeof ( UrlToImageSourceConverter ) );

		public object Convert ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			var path = value as string;

			// Whitespace-only paths count as missing, the same as null or a value that is not a
			// string.
			if ( string.IsNullOrWhiteSpace ( path ) ) {
				if ( !string.IsNullOrEmpty ( FallbackImage ) ) {
					return new System.Windows.Media.Imaging.BitmapImage ( new Uri ( FallbackImage ) );
				}

				Logger.LogDebug ( "Ignoring value [{0}]", value );
				return null;
			}

			// The single-argument Uri constructor needs an absolute URI, so a relative path throws
			// UriFormatException here.
			return new System.Windows.Media.Imaging.BitmapImage ( new Uri ( path ) );
		}

		public object ConvertBack ( object value, Type targetType, object parameter, System.Globalization.CultureInfo culture ) {
			// The converter only works from source to target, so bindings using it must not write
			// back.
			throw new NotSupportedException ();
		}
	}
}
