/*
 * Wraps WPF and Win32 services: open, folder and save pickers, opening files and links through the
 * shell, registering a URL scheme in the current user's registry, and reading the Windows version
 * for DPI calls. GetCurrentWindow picks the window in front, which owns the three pickers and the
 * scheme registration's message box. Also offers a relative-path helper and a depth-first search
 * of the visual tree.
 */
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
        /// <summary>
        /// Prefers the active window and falls back to MainWindow; returns null when no WPF
        /// Application is running.
        /// </summary>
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

        /// <summary>
        /// Returns the chosen path, or null on cancel. CheckFileExists limits the choice to
        /// existing files, and with no filter given every file is listed.
        /// </summary>
        public static string BrowseForFile(string title, string initialPath = null, string defaultExt = null, string filter = null)
        {
            var dialog = new OpenFileDialog { Title = title, DefaultExt = defaultExt ?? string.Empty, Filter = filter ?? "All Files|*.*", CheckFileExists = true };
            // An initial path naming a file opens the dialog in that file's folder.
            if (!string.IsNullOrEmpty(initialPath))
                dialog.InitialDirectory = Directory.Exists(initialPath) ? initialPath : Path.GetDirectoryName(initialPath);
            return dialog.ShowDialog(GetCurrentWindow()) == true ? dialog.FileName : null;
        }

        public static string BrowseForFolder(string title, string initialPath = null)
        {
            var dialog = new OpenFolderDialog { Title = title };
            // A folder that does not exist is ignored, leaving the dialog's own starting folder.
            if (!string.IsNullOrEmpty(initialPath) && Directory.Exists(initialPath))
                dialog.InitialDirectory = initialPath;
            return dialog.ShowDialog(GetCurrentWindow()) == true ? dialog.FolderName : null;
        }

        public static string BrowseToSaveFile(string title, string initialPath, string defaultExt, string filter, bool overwritePrompt)
        {
            var dialog = new SaveFileDialog { Title = title, DefaultExt = defaultExt ?? string.Empty, Filter = filter ?? "All Files|*.*", OverwritePrompt = overwritePrompt };
            if (!string.IsNullOrEmpty(initialPath))
            {
                // A folder opens as is; a file path is split, so its folder opens with its name
                // prefilled.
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
            // UseShellExecute makes the shell open the file with its associated program; an empty
            // path does nothing.
            if (!string.IsNullOrEmpty(path))
                Process.Start(new ProcessStartInfo(path) { UseShellExecute = true });
        }

        public enum WindowsVersion
        {
            Unknown,
            Version7,
            Version8,
            Version81,
            Version10
        }

        /// <summary>
        /// Maps major.minor: 10 and above is Version10, 6.3 is Version81, 6.2 is Version8, 6.1 is
        /// Version7, and anything else, or a non-NT platform, is Unknown.
        /// </summary>
        public static WindowsVersion GetWindowsVersion()
        {
            var v = Environment.OSVersion.Version;
            if (Environment.OSVersion.Platform != PlatformID.Win32NT)
                return WindowsVersion.Unknown;
            if (v.Major >= 10)
                return WindowsVersion.Version10;
            if (v.Major == 6 && v.Minor >= 3)
                return WindowsVersion.Version81;
            if (v.Major == 6 && v.Minor == 2)
                return WindowsVersion.Version8;
            return v.Major == 6 && v.Minor == 1 ? WindowsVersion.Version7 : WindowsVersion.Unknown;
        }

        [System.Runtime.InteropServices.DllImport("user32.dll")]
        private static extern IntPtr SetThreadDpiAwarenessContext(IntPtr dpiContext);

        /// <summary>Lets a system dialog draw unscaled: the calling thread becomes DPI-unaware.</summary>
        public static void SetDPIProcessUnaware()
        {
            // The >= test depends on the enum order, with Version10 declared last.
            if (GetWindowsVersion() >= WindowsVersion.Version10)
                SetThreadDpiAwarenessContext(new IntPtr(-1));
        }

        public static void SetDPIProcessPerMonitor()
        {
            if (GetWindowsVersion() >= WindowsVersion.Version10)
                SetThreadDpiAwarenessContext(new IntPtr(-3));
        }

        /// <summary>
        /// Registers the sourcetree: URL scheme for the current user, opened by this program with -url.
        /// </summary>
        public static void SetURIAssociation(bool displaySuccess)
        {
            // The running executable's path is written so the link launches this same program.
            string exe = Process.GetCurrentProcess().MainModule.FileName;
            using (var key = Registry.CurrentUser.CreateSubKey(@"Software\Classes\sourcetree"))
            {
                // The default value and the empty "URL Protocol" value mark the key as a URL
                // scheme; Windows puts the full link in place of %1.
                key.SetValue(string.Empty, "URL:sourcetree");
                key.SetValue("URL Protocol", string.Empty);
                using (var command = key.CreateSubKey(@"shell\open\command"))
                    command.SetValue(string.Empty, $"\"{exe}\" -url \"%1\"");
            }
            if (displaySuccess)
                MessageBox.Show(GetCurrentWindow(), "sourcetree:// links now open in this program.");
        }

        /// <summary>
        /// A null Uri passes a null string on, whose start failure is reported like any other.
        /// </summary>
        public static void OpenWebBrowser(Uri uri, INotificationsManager notificationsManager) => OpenWebBrowser(uri?.ToString(), notificationsManager);

        public static void OpenWebBrowser(string url, INotificationsManager notificationsManager)
        {
            try
            {
                Process.Start(new ProcessStartInfo(url) { UseShellExecute = true });
            }
            catch (Exception ex)
            {
                // A start failure is shown as a dialog titled with the URL instead of being
                // thrown.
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
            // Path.GetRelativePath returns toPath unchanged when the paths share no root, so a
            // rooted result means no relative path.
            if (Path.IsPathRooted(relative))
                return null;
            // From C:\repo, C:\repo\lib becomes ".\lib", C:\other stays "..\other", and C:\repo
            // itself stays ".".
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
                // Each child is tested before its own descendants and then the next sibling, so
                // the first match in pre-order is returned.
                var found = child as T ?? GetVisualChild<T>(child);
                if (found != null)
                    return found;
            }
            return null;
        }

        public static string GetWindowsVersionNumber() => Environment.OSVersion.Version.ToString();
    }
}
