/*
 * Colors FormattedLine visuals with ColorCode's parser and styles instead of writing output, so
 * Write is left empty. FormatLine parses each visible line, and StyleLine turns a styled scope's
 * hex foreground into a brush applied over that scope's characters.
 */
using ColorCode;
using ColorCode.Common;
using ColorCode.Parsing;
using ColorCode.Styling;
using System;
using System.Collections.Generic;
using System.Windows.Media;

namespace Atlassian.GutenbergTextView
{
    public class TextViewColorizer : CodeColorizerBase
    {
		public TextViewColorizer(StyleDictionary Style = null, ILanguageParser languageParser = null) : base(Style, languageParser)
		{
		}
		
		internal void FormatLine(ILanguage language, List<FormattedLine> lines)
		{
			foreach (var line in lines)
			{
				if (line.Visible)
				{
					// The parser can call back more than once per line, and offset sums each
					// chunk's length to keep later scope indexes relative to the whole line.
					var offset = 0;
					
					//ColorCode.GenericParser is old so doesn't let us know it's done parsing (fires recursive callbacks occasionally),
					//but doesn't overwrite scopes either. Only thing out of our way at this point is the tab <=> space translation.
					languageParser.Parse(line.Content, language, (parsedCode, captures) =>
					{
						foreach (var scope in captures)
						{
							StyleLine(line, scope, offset);
						}
						offset += parsedCode.Length;
					});
				}
			}
		}

		private void StyleLine(FormattedLine line, Scope scope, int offset)
		{
			// Scopes with no style, or with no foreground, leave the line's colors unchanged.
			if (this.Styles.Contains(scope.Name))
			{
				var style = this.Styles[scope.Name];

				if (!String.IsNullOrEmpty(style.Foreground))
				{
					var foreground = GetSolidColorBrush(style.Foreground);
					line.Visual.SetForeground(foreground, scope.Index + offset, scope.Length);

				}
            }
        }

		protected override void Write(string parsedSourceCode, IList<Scope> scopes) { }

		private static SolidColorBrush GetSolidColorBrush(string hex)
		{
			// Expects 6 or 8 hex digits after an optional #; with 8 digits the first pair is
			// alpha, otherwise alpha is 255. "#FF8000" gives opaque 255, 128, 0.
			hex = hex.Replace("#", string.Empty);
			byte a = 255;
			var startIndex = 0;
			if (hex.Length == 8)
			{
				a = (byte)(Convert.ToUInt32(hex.Substring(startIndex, 2), 16));
				startIndex += 2;
			}
			var r = (byte)(Convert.ToUInt32(hex.Substring(startIndex, 2), 16));
			startIndex += 2;
			var g = (byte)(Convert.ToUInt32(hex.Substring(startIndex, 2), 16));
			startIndex += 2;
			var b = (byte)(Convert.ToUInt32(hex.Substring(startIndex, 2), 16));
			return new SolidColorBrush(Color.FromArgb(a, r, g, b));
		}
	}
}
