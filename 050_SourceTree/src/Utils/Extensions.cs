/*
 * Extension helpers: thin wrappers over FileHelper, StringHelper and DebugTools, plus
 * self-contained helpers that split lines, turn file globs into regular expressions and convert
 * plain strings to SecureString and back.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using System.Security;
using System.Text.RegularExpressions;
using SourceTree.Shared;

namespace SourceTree.Utils
{
    /// <summary>
    /// Extension helpers for strings, secure strings, sequences and exceptions.
    /// </summary>
    public static class Extensions
    {
        public static bool IsNullOrWhiteSpace(this string text) => string.IsNullOrWhiteSpace(text);

        /// <summary>
        /// The receiver becomes the first part, so "repo".CombinePath(".git", "config") combines
        /// "repo", ".git" and "config" in that order.
        /// </summary>
        public static string CombinePath(this string path, params string[] parts) => FileHelper.CombinePath(new[] { path }.Concat(parts).ToArray());

        public static bool FileExists(this string path) => FileHelper.FileExists(path);

        public static bool DirectoryExists(this string path) => FileHelper.DirectoryExists(path);

        public static string GetDirectoryName(this string path) => FileHelper.GetDirectoryName(path);

        /// <summary>
        /// The last folder or file name of a path, ignoring a trailing separator.
        /// </summary>
        public static string LastPathComponent(this string path) =>
            Path.GetFileName(path?.TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar));

        /// <summary>
        /// "\r\n" is listed first so a CRLF break counts as one break; blank lines are dropped, so
        /// "a\n\nb" gives two lines.
        /// </summary>
        public static string[] ToArrayOfLines(this string text) =>
            string.IsNullOrEmpty(text) ? new string[0] : text.Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.RemoveEmptyEntries);

        /// <summary>
        /// The first line of the text; with skipBlankLines the first line holding more than white
        /// space. Empty when there is none.
        /// </summary>
        public static string FirstLine(this string text, bool skipBlankLines = true)
        {
            // StringSplitOptions.None keeps blank lines, and Split always returns at least one
            // element, so lines[0] exists even for empty text.
            var lines = (text ?? string.Empty).Split(new[] { "\r\n", "\n", "\r" }, StringSplitOptions.None);
            return (skipBlankLines ? lines.FirstOrDefault(l => !string.IsNullOrWhiteSpace(l)) : lines[0]) ?? string.Empty;
        }

        /// <summary>
        /// Strips the Unicode line separator, paragraph separator and next-line characters, which
        /// the line splits in this class do not treat as breaks.
        /// </summary>
        public static string RemoveUnicodeLineSeparators(this string text) =>
            text?.Replace("\u2028", string.Empty).Replace("\u2029", string.Empty).Replace("\u0085", string.Empty);

        /// <summary>
        /// A file glob as an anchored regular expression: * matches within a folder, ** across
        /// folders, ? one character.
        /// </summary>
        public static string GlobToRegex(this string glob)
        {
            var pattern = Regex.Escape(glob).Replace(@"\*\*", "\u0001").Replace(@"\*", @"[^/\\]*").Replace("\u0001", ".*").Replace(@"\?", ".");
            return "^" + pattern + "$";
        }

        public static bool ParseUserNameString(this string text, out string name, out string email) =>
            StringHelper.ParseUserNameString(text, out name, out email);

        /// <summary>
        /// Yields exactly one element, even when item is null, and only when the sequence is
        /// enumerated.
        /// </summary>
        public static IEnumerable<T> ObjectAsEnumerable<T>(this T item)
        {
            yield return item;
        }

        public static IEnumerable<T> EmptyIfNull<T>(this IEnumerable<T> source) => source ?? Enumerable.Empty<T>();

        public static string FullExceptionMessage(this Exception exception) => DebugTools.FullExceptionMessage(exception);

        public static SecureString ToSecureString(this string text)
        {
            var secure = new SecureString();
            // Null text gives an empty SecureString.
            foreach (var c in text ?? string.Empty)
                secure.AppendChar(c);
            // Read-only, so callers cannot append more characters to it.
            secure.MakeReadOnly();
            return secure;
        }

        public static string ToUnsecureString(this SecureString secure)
        {
            if (secure == null)
                return null;

            var ptr = IntPtr.Zero;
            try
            {
                // Copies the secret into unmanaged memory; the finally block zeroes and frees that
                // copy even if the conversion throws.
                ptr = Marshal.SecureStringToGlobalAllocUnicode(secure);
                return Marshal.PtrToStringUni(ptr);
            }
            finally
            {
                Marshal.ZeroFreeGlobalAllocUnicode(ptr);
            }
        }
    }
}
