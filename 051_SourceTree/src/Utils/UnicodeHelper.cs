using System.Text;
using System.Text.RegularExpressions;

namespace SourceTree.Utils
{
    public static class UnicodeHelper
    {
        /// <summary>
        /// These are regex patterns that are matched against the escaped text produced by
        /// ToUnicodeString, not against the raw characters.
        /// </summary>
        public const string BidiCodeReplacementSymbol = @"\uFFFD";
        public const string BidiCodeSymbol1 = @"\\u202A"; //In the C# the escape "\" is rendered as "\\"
        public const string BidiCodeSymbol2 = @"\\u202B";
        public const string BidiCodeSymbol3 = @"\\u202C";
        public const string BidiCodeSymbol4 = @"\\u202D";
        public const string BidiCodeSymbol5 = @"\\u202E";
        public const string BidiCodeSymbol6 = @"\\u2066";
        public const string BidiCodeSymbol7 = @"\\u2067";
        public const string BidiCodeSymbol8 = @"\\u2068";
        public const string BidiCodeSymbol9 = @"\\u2069";

        public static string ToUnicodeString(this string str)
        {
            var sb = new StringBuilder();

            foreach (var c in str)
            {
                sb.Append(@"\u" + ((int)c).ToString("X4"));
            }

            return sb.ToString();
        }

        /// <summary>
        /// Replaces the Unicode directional embedding code in text with a Unicode replacement symbol.
        /// </summary>
        /// <remarks>
        /// PowerShell converts unicode characters into a Unicode code string. For example, the PowerShell string "TEXT" is converted into "\u2068TEXT\u2069".
        /// The codes "\u2068" and "\u2069" are Unicode directional embedding codes that seem to confuse the git command prompt.
        /// We replace these codes with the Unicode "Replacement Character" u+FFFD, looking like a question mark inside a diamond.
        /// </remarks>
        public static string GetNormalizedStringFromBidiCode(string text)
        {
            // Null is returned as an empty string, not as null.
            if (string.IsNullOrEmpty(text))
            {
                return string.Empty;
            }

            // The text is escaped first so the patterns can match code points as literal text. The
            // IgnoreCase option covers upper- and lower-case hex digits.
            text = ToUnicodeString(text);
            text = Regex.Replace(text, BidiCodeSymbol1, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol2, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol3, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol4, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol5, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol6, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol7, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol8, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);
            text = Regex.Replace(text, BidiCodeSymbol9, BidiCodeReplacementSymbol, RegexOptions.IgnoreCase);

            text = Regex.Unescape(text);

            return text;
        }
    }


}
