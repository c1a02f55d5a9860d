using System;
using System.IO;
using System.Text;
using System.Threading;
using Microsoft.VisualBasic.FileIO;
using SourceTree.Configuration;
using SourceTree.Model;

namespace SourceTree.Utils
{
    [Flags]
    public enum DeleteOptions
    {
        /// <summary>
        /// Clears the read-only and hidden attributes before deleting.
        /// </summary>
        RDWHidden = 1
    }

    /// <summary>
    /// File system helpers that never throw for a missing path.
    /// </summary>
    public static class FileHelper
    {
        public static string CombinePath(params string[] parts) => Path.Combine(parts);

        public static bool FileExists(string path) => !string.IsNullOrEmpty(path) && File.Exists(path);

        public static bool DirectoryExists(string path) => !string.IsNullOrEmpty(path) && Directory.Exists(path);

        public static string GetDirectoryName(string path) => Path.GetDirectoryName(path);

        public static string GetFileName(string path) => Path.GetFileName(path);

        public static string GetFileExtension(string path) => Path.GetExtension(path);

        public static bool IsPathRooted(string path) => !string.IsNullOrEmpty(path) && Path.IsPathRooted(path);

        /// <summary>
        /// Null when nothing exists at the path.
        /// </summary>
        public static bool? IsDirectory(string path)
        {
            if (DirectoryExists(path))
                return true;
            if (FileExists(path))
                return false;
            return null;
        }

        /// <summary>
        /// The path of fullPath below basePath ("." for basePath itself), or null when it is not below
        /// it; a relative fullPath is taken from basePath.
        /// </summary>
        public static string GetRelativePath(string basePath, string fullPath)
        {
            var relative = Path.GetRelativePath(Path.GetFullPath(basePath), Path.GetFullPath(fullPath, Path.GetFullPath(basePath)));
            return relative.StartsWith("..") || Path.IsPathRooted(relative) ? null : relative;
        }

        /// <summary>
        /// Creates the folder and its parents; false when it could not be made.
        /// </summary>
        public static bool EnsurePathExists(string path)
        {
            try
            {
                Directory.CreateDirectory(path);
                return true;
            }
            catch (Exception)
            {
                return false;
            }
        }

        public static void DeleteFile(string path)
        {
            if (FileExists(path))
                File.Delete(path);
        }

        public static void DeleteFile(string path, DeleteOptions options)
        {
            if (FileExists(path) && options.HasFlag(DeleteOptions.RDWHidden))
                File.SetAttributes(path, File.GetAttributes(path) & ~(FileAttributes.ReadOnly | FileAttributes.Hidden));
            DeleteFile(path);
        }

        /// <summary>
        /// Tries again after a short wait while the file is locked; the last failure is thrown.
        /// </summary>
        public static void DeleteFile(string path, int retries)
        {
            for (var attempt = 0; ; attempt++)
            {
                try
                {
                    DeleteFile(path);
                    return;
                }
                catch (IOException) when (attempt < retries)
                {
                }
                catch (UnauthorizedAccessException) when (attempt < retries)
                {
                }

                Thread.Sleep(100);
            }
        }

        /// <summary>
        /// Sends the folder to the recycle bin where there is one; elsewhere it is deleted.
        /// </summary>
        public static void RecycleDirectory(string path)
        {
            if (!DirectoryExists(path))
                return;

            if (OperatingSystem.IsWindows())
                FileSystem.DeleteDirectory(path, UIOption.OnlyErrorDialogs, RecycleOption.SendToRecycleBin);
            else
                Directory.Delete(path, true);
        }

        /// <summary>
        /// Writes through a temporary file beside the target and moves it into place, so a failed
        /// write leaves the old file whole. False when the write failed.
        /// </summary>
        public static bool WriteFileAtomically(string path, Action<Stream> write)
        {
            var temp = path + ".tmp";
            try
            {
                using (var stream = File.Create(temp))
                {
                    write(stream);
                }

                File.Move(temp, path, true);
                return true;
            }
            catch (Exception)
            {
                try
                {
                    DeleteFile(temp);
                }
                catch (Exception)
                {
                }

                return false;
            }
        }

        /// <summary>
        /// The line ending of the file's first line break.
        /// </summary>
        public static LineEndingType DetermineLineEndings(string path)
        {
            return StringHelper.DetermineTextFormatFromString(File.ReadAllText(path));
        }

        public static string GetNextLineFromString(string text, int start, out LineEndingType lineEnding, out int nextLineStart)
        {
            return StringHelper.GetNextLineFromString(text, start, out lineEnding, out nextLineStart);
        }

        /// <summary>
        /// Expands each tab to the next tab stop; the width is the "TabWidth" setting.
        /// </summary>
        public static string ConvertTabsToSpaces(string line, IConfigurationManager configurationManager)
        {
            if (string.IsNullOrEmpty(line) || line.IndexOf('\t') < 0)
                return line;

            var width = Math.Max(1, configurationManager.GetSettingValue("TabWidth", 4));
            var sb = new StringBuilder(line.Length + 16);
            foreach (var c in line)
            {
                if (c == '\t')
                    sb.Append(' ', width - sb.Length % width);
                else
                    sb.Append(c);
            }

            return sb.ToString();
        }
    }
}
