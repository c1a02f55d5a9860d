/*
 * Text helpers: detecting the line-ending style of text, mapping a style to its characters,
 * reading a string one line at a time, building and parsing "name <email>" strings, checking an
 * email's form and listing strings for a dialog.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using SourceTree.Model;

namespace SourceTree.Utils
{
	public static class StringHelper
	{
		public static LineEndingType DetermineTextFormatFromString(string content)
		{
			if (content == null)
				return LineEndingType.Win32;

			// Only the first line break decides: "a\r\nb\nc" gives Win32 and "a\nb\r\n" gives
			// Unix; text without a break, and null, default to Win32.
			int pos = content.IndexOfAny(new[] {'\n', '\r'});
			if (pos != -1)
			{
				// A lone '\r', including one that ends the text, counts as Unix.
				if (pos + 1 < content.Length &&
				    content[pos] == '\r' &&
				    content[pos + 1] == '\n')
				{
					return LineEndingType.Win32;
				}

				return LineEndingType.Unix;
			}
			else
				return LineEndingType.Win32;
		}

		public static string GetLineEnding(LineEndingType le)
		{
			switch (le)
			{
				case LineEndingType.Win32:
					return "\r\n";
				case LineEndingType.Unix:
					return "\n";
				case LineEndingType.Unknown:
					break;
			}

			// Unknown and any other value fall back to Windows line endings.
			return "\r\n";
		}

		/// <summary>
		/// Returns the text from start up to the next break, without the break, and sets
		/// nextLineStart just past it: "ab\r\ncd" at 0 gives "ab", Win32 and 4; at 4 it gives "cd",
		/// Unknown and 6, so callers loop until nextLineStart reaches the length.
		/// </summary>
		public static string GetNextLineFromString(string diff, int start, out LineEndingType le, out int nextLineStart)
		{
			int lineend = diff.IndexOfAny(new[] {'\n', '\r'}, start);
			int tmpEnd = -1;
			if (lineend != -1)
			{
				if (lineend + 1 < diff.Length &&
				    diff[lineend] == '\r' &&
				    diff[lineend + 1] == '\n')
				{
					le = LineEndingType.Win32;
					nextLineStart = lineend + 2;
				}
				else
				{
					le = LineEndingType.Unix;
					nextLineStart = lineend + 1;
				}

				tmpEnd = lineend;
			}
			else
			{
				le = LineEndingType.Unknown;
				nextLineStart = diff.Length;
				tmpEnd = diff.Length;
			}

			int lineLength = tmpEnd - start;
			if (lineLength > 0)
				return diff.Substring(start, lineLength);
			else
				return string.Empty;
		}

		/// <summary>
		/// Gives "name &lt;email&gt;" when both are set, otherwise whichever one is set, or null
		/// when neither is.
		/// </summary>
		public static string CreateUsernameString(string name, string email)
		{
			if (!string.IsNullOrEmpty(name) && !string.IsNullOrEmpty(email))
			{
				return string.Format("{0} <{1}>", name, email);
			}
			else if (!string.IsNullOrEmpty(name))
				return name;
			else if (!string.IsNullOrEmpty(email))
				return email;
			else
				return null;
		}

		public static bool ParseUserNameString(string instr, out string name, out string email)
		{
			name = string.Empty;
			email = string.Empty;

			if (string.IsNullOrEmpty(instr))
				return false;

			try
			{
				int start = instr.IndexOf('<');
				int end = instr.LastIndexOf('>');
				if (start != -1 && end != -1 && end > start)
				{
					name = instr.Substring(0, start).Trim();
					email = instr.Substring(start + 1, end - start - 1).Trim();
				}
				else
				{
					name = instr;
				}
			}
			catch (Exception)
			{
			}

			return !string.IsNullOrEmpty(name) || !string.IsNullOrEmpty(email);
		}

		public static bool IsEmailAddressValid(string email)
		{
			if (string.IsNullOrEmpty(email))
				return false;

			string pattern =
				"^(?!\\.)(\"([^\"\\r\\\\]|\\\\[\"\\r\\\\])*\"|([-a-z0-9!#$%&'*+/=?^_`{|}~]|(?<!\\.)\\.)*)(?<!\\.)@[a-z0-9][\\w\\.-]*[a-z0-9]\\.[a-z][a-z\\.]*[a-z]$";
			// The pattern is built and matched case-insensitively on each call.
			var Rg = new Regex(pattern, RegexOptions.IgnoreCase);
			return Rg.IsMatch(email);
		}

		public static string ListToStringForDialog(System.Collections.Generic.IEnumerable<string> list)
		{
			// At most ten entries are shown, one per line, with "..." appended when the list holds
			// more.
			var items = list.Take(10).ToList();
			if (list.Count() > 10)
			{
				items.Add("...");
			}
			return String.Join(Environment.NewLine, items);
		}
	}
}
