/*
 * Implements the base manager's Show and OnUiThread hooks for WPF. Show builds a task dialog over
 * the current window, runs it through OnUiThread and turns the result into a button index. The
 * optional don't-ask-again state goes in and comes back through the ref suppressed argument.
 */
using System;
using System.ComponentModel.Composition;
using System.Windows;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Utils;
using TaskDialogInterop;

namespace SourceTree.Notifications
{
    /// <summary>
    /// The program's notifications manager: dialogs as task dialogs over the current window, flag
    /// notifications kept on the UI thread for the main window's flag.
    /// </summary>
    [Export(typeof(INotificationsManager))]
    public class NotificationsManager : NotificationsManagerBase
    {
        [ImportingConstructor]
        public NotificationsManager(IConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        protected override int? Show(string title, string instruction, string message, string details, string[] buttons, bool commandLinks, NotificationIconNames icon, ref bool? suppressed)
        {
            // A ref parameter cannot be captured by the lambda, so its value is first copied to a
            // local.
            var box = suppressed;
            TaskDialogResult result = null;
            // Buttons go to CommandButtons as command links and otherwise to CustomButtons. The
            // verification checkbox appears only when suppressed has a value and starts ticked
            // when it is true.
            OnUiThread(() => result = TaskDialog.Show(new TaskDialogOptions
            {
                Owner = GeneralHelper.GetCurrentWindow(), Title = title, MainInstruction = instruction, Content = message, FooterText = details,
                MainIcon = icon == NotificationIconNames.Information ? VistaTaskDialogIcon.Information : icon == NotificationIconNames.Warning ? VistaTaskDialogIcon.Warning
                    : icon == NotificationIconNames.Error ? VistaTaskDialogIcon.Error : VistaTaskDialogIcon.None,
                CommandButtons = commandLinks ? buttons : null, CustomButtons = commandLinks ? new string[0] : buttons,
                VerificationText = box.HasValue ? Labels.DontAskAgain : null, VerificationByDefault = box == true
            }));
            // suppressed is written back only when the caller passed a value, and a null stays
            // null. For example, false with the box ticked becomes true.
            if (box.HasValue)
                suppressed = result.VerificationChecked == true;
            return commandLinks ? result.CommandButtonResult : result.CustomButtonResult;
        }

        protected override void OnUiThread(Action action)
        {
            var dispatcher = Application.Current?.Dispatcher;
            // When there is no application dispatcher, or this is already its thread, the action
            // runs at once; otherwise Invoke runs it on the dispatcher thread.
            if (dispatcher == null || dispatcher.CheckAccess())
                action();
            else
                dispatcher.Invoke(action);
        }
    }
}
