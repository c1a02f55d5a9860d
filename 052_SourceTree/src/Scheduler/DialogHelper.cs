using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using SourceTree.Utils;
using TaskDialogInterop;

namespace SourceTree.Scheduler
{
    /// <summary>
    /// Message boxes shown as task dialogs over the current window, and the warnings the user can
    /// choose not to see again.
    /// </summary>
    public static class DialogHelper
    {
        public const string DoNotShowAgain = "Do not show this again";

        public static TaskDialogResult ShowMessageBox(string title, string message, TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon,
            string verificationText = null, bool verificationByDefault = false)
        {
            var options = new TaskDialogOptions
            {
                Owner = WindowsOSHelper.GetCurrentWindow(),
                Title = title,
                MainInstruction = title,
                Content = message,
                MainIcon = icon,
                CommonButtons = buttons,
                VerificationText = verificationText,
                VerificationByDefault = verificationByDefault
            };
            return Invoke(() => TaskDialog.Show(options));
        }

        public static TaskDialogResult ShowMessageBoxWithRadioButtons(string title, string message, string[] radioButtons, TaskDialogCommonButtons buttons, VistaTaskDialogIcon icon)
        {
            var options = new TaskDialogOptions
            {
                Owner = WindowsOSHelper.GetCurrentWindow(),
                Title = title,
                MainInstruction = title,
                Content = message,
                MainIcon = icon,
                CommonButtons = buttons,
                RadioButtons = radioButtons
            };
            return Invoke(() => TaskDialog.Show(options));
        }

        /// <summary>
        /// One command button per choice; CommandButtonResult is the chosen one's index, null when closed without one.
        /// </summary>
        public static TaskDialogResult ShowMessageBoxWithCommandButtonsFooter(string title, string mainInstruction, string message, string footer,
            string[] commandButtons, VistaTaskDialogIcon icon)
        {
            var options = new TaskDialogOptions
            {
                Owner = WindowsOSHelper.GetCurrentWindow(),
                Title = title,
                MainInstruction = mainInstruction,
                Content = message,
                FooterText = footer,
                MainIcon = icon,
                CommonButtons = TaskDialogCommonButtons.Close,
                CommandButtons = commandButtons
            };
            return Invoke(() => TaskDialog.Show(options));
        }

        /// <summary>
        /// Asks unless the user chose not to be asked again; then the affirmative answer is taken.
        /// The "do not show again" choice is handed to suppressChanged.
        /// </summary>
        public static TaskDialogSimpleResult MaybeShowSuppressedMessageBox(string title, string message, TaskDialogCommonButtons buttons, bool suppressed,
            Action<bool> suppressChanged)
        {
            if (suppressed)
                return buttons == TaskDialogCommonButtons.YesNo || buttons == TaskDialogCommonButtons.YesNoCancel ? TaskDialogSimpleResult.Yes : TaskDialogSimpleResult.Ok;

            var result = ShowMessageBox(title, message, buttons, VistaTaskDialogIcon.Warning, DoNotShowAgain, false);
            bool affirmative = result.Result == TaskDialogSimpleResult.Ok || result.Result == TaskDialogSimpleResult.Yes;
            if (affirmative && result.VerificationChecked == true)
                suppressChanged?.Invoke(true);
            return result.Result;
        }

        /// <summary>
        /// One entry a line, at most maxItems of them, then a line telling how many more there are.
        /// </summary>
        public static string ListToStringForDialog(IEnumerable<string> list, int maxItems = 10)
        {
            var items = (list ?? Enumerable.Empty<string>()).ToList();
            var shown = string.Join(Environment.NewLine, items.Take(maxItems));
            return items.Count > maxItems ? shown + Environment.NewLine + $"... ({items.Count - maxItems} more)" : shown;
        }

        private static T Invoke<T>(Func<T> func)
        {
            var dispatcher = Application.Current?.Dispatcher;
            return dispatcher == null || dispatcher.CheckAccess() ? func() : dispatcher.Invoke(func);
        }
    }

    /// <summary>
    /// Copies text to the clipboard, trying again while another program holds it.
    /// </summary>
    public static class ClipboardHelper
    {
        public static bool ClipboardSetTextSafely(string text)
        {
            for (int attempt = 0; attempt < 5; attempt++)
            {
                try
                {
                    Clipboard.SetText(text ?? string.Empty);
                    return true;
                }
                catch (System.Runtime.InteropServices.COMException)
                {
                    System.Threading.Thread.Sleep(50);
                }
            }
            return false;
        }
    }
}
