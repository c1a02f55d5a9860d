using System.IO;

namespace SourceTree.Utils
{
    public static class PathHelper
    {
        /// <summary>
        /// Writes a path with this system's directory separator and without a trailing one; an empty path stays empty.
        /// </summary>
        public static string StandardisePath(string path)
        {
            if (string.IsNullOrEmpty(path))
                return path;

            string standard = path.Replace('\\', Path.DirectorySeparatorChar).Replace('/', Path.DirectorySeparatorChar);
            return standard.Length > 1 ? standard.TrimEnd(Path.DirectorySeparatorChar) : standard;
        }
    }
}
