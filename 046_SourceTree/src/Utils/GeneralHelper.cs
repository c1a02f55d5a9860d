/*
 * Static helpers for windows, screens, the browser, the clipboard, downloads and XML. Most forward
 * to other helpers or to WinForms' Screen. The failure and download methods run their dialogs
 * through the given dispatcher. DownloadFile reads its result only after Invoke returns, so it
 * relies on Invoke having run the action by then.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Interop;
using SourceTree.Notifications;
using SourceTree.Scheduler;
using SourceTree.Security;
using SourceTree.ViewModel;
using SourceTree.View;
using SourceTree.Web;
using System.Interfaces;
using WinForms = System.Windows.Forms;

namespace SourceTree.Utils
{
    /// <summary>
    /// The program's window, screen, browser, clipboard and download helpers.
    /// </summary>
    public static class GeneralHelper
    {
        public static Window GetCurrentWindow() => WindowsOSHelper.GetCurrentWindow();

        public static void OpenWebBrowser(string url) => WindowsOSHelper.OpenWebBrowser(url, null);

        public static void ClipboardSetTextSafely(string text) => ClipboardHelper.ClipboardSetTextSafely(text);

        /// <summary>
        /// Reports a task that failed (a tool that could not start or ended with an error) on the UI thread.
        /// </summary>
        public static void HandleGeneralTaskFailure(IDispatcher dispatcher, string title, string command, int exitCode, string output, bool showDialog)
        {
            if (!showDialog)
                return;
            // An exit code of -1 leaves out the number: command "x" with output "boom" gives "x:
            // boom", and exit code 2 gives "x (2): boom". An empty title falls back to the
            // command.
            string message = exitCode == -1 ? $"{command}: {output}" : $"{command} ({exitCode}): {output}";
            dispatcher.Invoke(() => MessageBox.Show(GetCurrentWindow(), message, string.IsNullOrEmpty(title) ? command : title, MessageBoxButton.OK, MessageBoxImage.Error));
        }

        /// <summary>
        /// Downloads url to dest in the download window (and extracts it to extractionDestination when given);
        /// true when it completed.
        /// </summary>
        public static bool DownloadFile(string url, string dest, IInteractionsManager interactionsManager, IWebManager webManager, IDispatcher dispatcher,
            IRepoProcessFactory repoProcessFactory, INotificationsManager notificationsManager, string extractionDestination = null)
        {
            // Stays false unless the action has run and the view model's DialogResult is true.
            bool result = false;
            dispatcher.Invoke(() =>
            {
                var vm = new DownloadWindowViewModel(interactionsManager, webManager, dispatcher, repoProcessFactory, notificationsManager, url, dest, true, extractionDestination);
                var window = new DownloadWindow { DataContext = vm, Owner = GetCurrentWindow() };
                DialogFactoryAbstract.ShowDialog(window);
                result = vm.DialogResult == true;
            });
            return result;
        }

        /// <summary>
        /// True only when two or more screens are attached.
        /// </summary>
        public static bool IsMultiMonitorSetup() => WinForms.Screen.AllScreens.Length > 1;

        /// <summary>
        /// Finds the screen through the window's native handle.
        /// </summary>
        public static string GetScreenDeviceName(Window window) => WinForms.Screen.FromHandle(new WindowInteropHelper(window).Handle).DeviceName;

        /// <summary>
        /// Gives Rectangle.Empty when no current screen has that device name.
        /// </summary>
        public static System.Drawing.Rectangle GetScreenBoundsByDeviceName(string deviceName) =>
            WinForms.Screen.AllScreens.FirstOrDefault(s => s.DeviceName == deviceName)?.Bounds ?? System.Drawing.Rectangle.Empty;

        /// <summary>
        /// Tests working areas, so a rectangle that lies only under a taskbar counts as off-screen.
        /// The window argument is not used.
        /// </summary>
        public static bool IsVisibleOnAnyScreen(Window window, System.Drawing.Rectangle rectangle) =>
            WinForms.Screen.AllScreens.Any(s => s.WorkingArea.IntersectsWith(rectangle));
        public static T DeserializeFromString<T>(string text) where T : class
        {
            // Only InvalidOperationException, which XmlSerializer raises for malformed or
            // mismatched XML, yields null. A null text throws from the StringReader constructor
            // instead.
            try
            {
                using (var reader = new System.IO.StringReader(text))
                    return (T)new System.Xml.Serialization.XmlSerializer(typeof(T)).Deserialize(reader);
            }
            catch (InvalidOperationException)
            {
                return null;
            }
        }

        public static string SerializeToString<T>(this T value)
        {
            using (var writer = new System.IO.StringWriter())
            {
                // StringWriter reports UTF-16 as its encoding, so the XML declaration names
                // utf-16.
                new System.Xml.Serialization.XmlSerializer(typeof(T)).Serialize(writer, value);
                return writer.ToString();
            }
        }
    }
}
