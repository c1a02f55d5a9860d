using System;
using System.IO;

namespace SourceTree.Utils
{
    public static class PathHelper
    {
        /// <summary>
        /// A leading "~" becomes the user's home folder and separators become the platform's own
        /// (backslashes on Windows); an empty path stays empty.
        /// </summary>
        public static string StandardisePath(string path)
        {
            if (string.IsNullOrEmpty(path)) return path;
            if (path.StartsWith("~"))
                path = Environment.GetFolderPath(Environment.SpecialFolder.UserProfile) + path.Substring(1);
            return path.Replace(Path.AltDirectorySeparatorChar, Path.DirectorySeparatorChar);
        }
    }
}
