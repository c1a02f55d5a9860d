using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Windows;
using System.Windows.Media;
using Microsoft.Win32;
using SourceTree.Notifications;

namespace SourceTree.Utils
{
    /// <summary>
    /// The operating system's dialogs and shell: file and folder pickers, opening files and links,
    /// the window in front.
    /// </summary>
    public static class WindowsOSHelper
    {
        public static Window GetCurrentWindow()
        {
            var app = Application.Current;
            if (app == null)
                return null;
            return app.Windows.Cast<Window>().FirstOrDefault(w => w.IsActive) ?? app.MainWindow;
        }

        public static void ActivateCurrentWindow()
        {
            GetCurrentWindow()?.Activate();
        }

        public static string BrowseForFile(string title, string initialPath = null, string defaultExt = null, string filter = null)
        {
            var dialog = new OpenFileDialog { Title = title, DefaultExt = defaultExt ?? string.Empty, Filter = filter ?? "All Files|*.*", CheckFileExists = true };
            if (!string.IsNullOrEmpty(initialPath))
                dialog.InitialDirectory = Directory.Exists(initialPath) ? initialPath : Path.GetDirectoryName(initialPath);
            return dialog.ShowDialog(GetCurrentWindow()) == true ? dialog.FileName : null;
        }

        public static string BrowseForFolder(string title, string initialPath = null)
        {
            var dialog = new OpenFolderDialog { Title = title };
            if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
                dialog.InitialDirectory = initialPath;
            return dialog.ShowDialog(GetCurrentWindow()) == true ? dialog.FolderName : null;
        }

        public static string BrowseToSaveFile(string title, string initialPath, string defaultExt, string filter, bool overwritePrompt)
        {
            var dialog = new SaveFileDialog { Title = title, DefaultExt = defaultExt ?? string.Empty, Filter = filter ?? "All Files|*.*", OverwritePrompt = overwritePrompt };
            if (!string.IsNullOrEmpty(initialPath))
            {
                if (Directory.Exists(initialPath))
                    dialog.InitialDirectory = initialPath;
                else
                {
                    dialog.InitialDirectory = Path.GetDirectoryName(initialPath);
                    dialog.FileName = Path.GetFileName(initialPath);
                }
            }
            return dialog.ShowDialog(GetCurrentWindow()) == true ? dialog.FileName : null;
        }

        /// <summary>
        /// Opens the file in the program the system associates with it.
        /// </summary>
        public static void EditFile(string path)
        {
            if (!string.IsNullOrEmpty(path))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public static void OpenWebBrowser(Uri uri, INotificationsManager notificationsManager) => OpenWebBrowser(uri?.ToString(), notificationsManager);

        public static void OpenWebBrowser(string url, INotificationsManager notificationsManager)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                notificationsManager?.ShowNotificationDialog(url, ex.Message);
            }
        }

        /// <summary>
        /// The path of toPath seen from fromPath, starting with "." for paths inside it, e.g. ".\lib";
        /// null when the two have no common root.
        /// </summary>
        public static string GetRelativePath(string fromPath, string toPath)
        {
            if (string.IsNullOrEmpty(fromPath) || string.IsNullOrEmpty(toPath))
                return null;
            var relative = Path.GetRelativePath(fromPath, toPath);
            if (Path.IsPathRooted(relative))
                return null;
            return relative == "." || relative.StartsWith("..") ? relative : "." + Path.DirectorySeparatorChar + relative;
        }

        /// <summary>
        /// The first visual descendant of the given type, searching depth first.
        /// </summary>
        public static T GetVisualChild<T>(DependencyObject parent) where T : DependencyObject
        {
            if (parent == null)
                return null;
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(parent); i++)
            {
                var child = VisualTreeHelper.GetChild(parent, i);
                var found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static string GetWindowsVersionNumber() => Environment.OSVersion.Version.ToString();
    }
}
