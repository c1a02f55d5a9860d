namespace SourceTree.Utils
{
    public static class StringExtensions
    {
        /// <summary>
        /// The text after the last line break; unless ignoreNewline, a break that ends the text does not count.
        /// </summary>
        public static string LastLine(this string text, bool ignoreNewline)
        {
            if (string.IsNullOrEmpty(text))
                return string.Empty;
            string t = ignoreNewline ? text : text.TrimEnd('\r', '\n');
            return t.Substring(t.LastIndexOf('\n') + 1).TrimEnd('\r');
        }
    }
}
