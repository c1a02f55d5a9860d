/*
 * Sends every dialog overload through the private Ask helper. Ask maps the index from the
 * subclass's Show back to a button label, and closedResult stands in when no button was picked.
 * Overloads that carry delegates pass that result to Act or to an index lookup, so a delegate runs
 * only when its own button was chosen. Flag notifications are added and removed through
 * OnUiThread. A push is dropped when an entry with the same Uid is already listed, and each listed
 * entry stays subscribed to DismissRequested until Dismissed unhooks it. Suppression comes either
 * from the caller's flag or from a configuration setting that is read before the dialog and
 * written after it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Configuration;
using SourceTree.Localisation;
using SourceTree.Utils;

namespace SourceTree.Notifications
{
    /// <summary>
    /// What the notifications manager decides: each dialog overload comes down to one call of
    /// Show, which the program's window layer draws; flag notifications stay in FlagNotifications
    /// until they ask to be dismissed, and one dismissed forever is not pushed again. A "Maybe"
    /// dialog whose suppress flag is already set is not shown and counts as its first button.
    /// </summary>
    public abstract class NotificationsManagerBase : INotificationsManager
    {
        protected NotificationsManagerBase(IConfigurationManager configurationManager)
        {
            ConfigurationManager = configurationManager;
        }

        public IConfigurationManager ConfigurationManager { get; }

        public ObservableCollection<IFlagNotification> FlagNotifications { get; } = new ObservableCollection<IFlagNotification>();

        /// <summary>
        /// Shows one dialog and returns the index of the button chosen, or null when it was closed;
        /// suppressed is non-null when a "don't ask again" box is shown, and comes back as ticked.
        /// </summary>
        protected abstract int? Show(string title, string instruction, string message, string details, string[] buttons, bool commandLinks, NotificationIconNames icon, ref bool? suppressed);

        /// <summary>
        /// Runs an action on the thread the flag notifications are shown on.
        /// </summary>
        protected virtual void OnUiThread(Action action) => action();

        private sealed class DialogResult : IInteractiveNotificationResult
        {
            public string Result { get; set; }

            public int? CustomButtonResult { get; set; }
        }

        /// <summary>
        /// Worked case: with buttons {Yes, No}, Show returning 1 gives Result No and
        /// CustomButtonResult 1. Show returning null, -1 or 2 gives Result = closedResult with a
        /// null index. So callers that test for index 0 read any close as a refusal.
        /// </summary>
        private DialogResult Ask(string title, string message, string details, string[] buttons, NotificationIconNames icon = NotificationIconNames.None,
            bool commandLinks = false, string instruction = null, Action<bool> suppressChanged = null, bool? suppress = null, string closedResult = null)
        {
            buttons = buttons ?? new string[0];
            // The checkbox is offered only when someone listens for its state. When
            // suppressChanged is set, box starts false (shown, unticked); otherwise it starts
            // null. Show writes the final state back through ref.
            var box = suppressChanged != null ? false : (bool?)null;
            // A true suppress flag returns before Show, so suppressChanged is not called and
            // CustomButtonResult stays null. With an empty buttons array, Result falls back to
            // closedResult.
            if (suppress == true)
                return new DialogResult { Result = buttons.FirstOrDefault() ?? closedResult };
            var index = Show(title, instruction, message, details, buttons, commandLinks, icon, ref box);
            // Called with the box state even when the dialog was closed without a button. A null
            // box reads as false.
            if (suppressChanged != null)
                suppressChanged(box == true);
            return index.HasValue && index >= 0 && index < buttons.Length
                ? new DialogResult { Result = buttons[index.Value], CustomButtonResult = index }
                : new DialogResult { Result = closedResult };
        }

        /// <summary>
        /// Only index 0 runs the delegate, because both callers of Act put customAction's label
        /// first in the buttons. Any other button, or a close, gives None.
        /// </summary>
        private Option<T> Act<T>(DialogResult result, Tuple<string, Func<T>> action)
            => result.CustomButtonResult == 0 ? Option<T>.Some(action.Item2()) : Option<T>.None();

        /// <summary>
        /// The icon text is matched to NotificationIconNames by name, ignoring case. An unknown or
        /// null name falls back to None instead of throwing.
        /// </summary>
        public IInteractiveNotificationResult ShowInteractiveDialog(string title, string mainInstruction, string content, string[] customButtons, string icon)
            => Ask(title, content, null, customButtons, Enum.TryParse<NotificationIconNames>(icon, true, out var i) ? i : NotificationIconNames.None, instruction: mainInstruction);

        [Obsolete]
        public INotificationResult MaybeShowSuppressedMessageBoxYesNo(string title, string message, bool suppressOption, Action<bool> suppressChangedAction)
            => MaybeShowNotificationDialogWithYesConfirmation(title, message, suppressOption, suppressChangedAction);

        /// <summary>
        /// A null callback is swapped for a no-op, so Ask still shows the checkbox. Closing the
        /// dialog reports No.
        /// </summary>
        public INotificationResult MaybeShowNotificationDialogWithYesConfirmation(string title, string message, bool suppressOption, Action<bool> suppressChangedAction)
            => Ask(title, message, null, new[] { Labels.Yes, Labels.No }, suppressChanged: suppressChangedAction ?? (_ => { }), suppress: suppressOption, closedResult: Labels.No);

        [Obsolete]
        public INotificationResult MaybeShowSuppressedMessageBoxCancel(string title, string message, bool suppressOption, Action<bool> suppressChangedAction)
            => MaybeShowNotificationDialog(title, message, suppressOption, suppressChangedAction);

        public INotificationResult MaybeShowNotificationDialog(string title, string message, bool suppressOption, Action<bool> suppressChangedAction)
            => Ask(title, message, null, new[] { Labels.OK, Labels.Cancel }, suppressChanged: suppressChangedAction ?? (_ => { }), suppress: suppressOption, closedResult: Labels.Cancel);

        /// <summary>
        /// When customButtons is null, a lone OK is shown. A suppressed call answers with the first
        /// button, while a close answers with defaultButton, which does not have to be one of the
        /// buttons.
        /// </summary>
        public INotificationResult MaybeShowSuppressedMessageBox(string title, string message, string[] customButtons, bool suppressOption, Action<bool> suppressChangedAction, string defaultButton)
            => Ask(title, message, null, customButtons ?? new[] { Labels.OK }, suppressChanged: suppressChangedAction ?? (_ => { }), suppress: suppressOption, closedResult: defaultButton);

        public void ShowNotificationDialog(string title, string message) => ShowNotificationDialog(title, message, (string)null);

        public void ShowNotificationDialog(string title, string message, string details) => Ask(title, message, details, new[] { Labels.OK }, NotificationIconNames.Information);

        public bool ShowNotificationDialogWithOKConfirmation(string title, string message) => ShowNotificationDialogWithOKConfirmation(title, message, null);

        /// <summary>
        /// True only for OK at index 0; Cancel and closing both give false. The Yes overload below
        /// follows the same rule with a Warning icon.
        /// </summary>
        public bool ShowNotificationDialogWithOKConfirmation(string title, string message, string details)
            => Ask(title, message, details, new[] { Labels.OK, Labels.Cancel }).CustomButtonResult == 0;

        public bool ShowNotificationDialogWithYesConfirmation(string title, string message) => ShowNotificationDialogWithYesConfirmation(title, message, null);

        public bool ShowNotificationDialogWithYesConfirmation(string title, string message, string details)
            => Ask(title, message, details, new[] { Labels.Yes, Labels.No }, NotificationIconNames.Warning).CustomButtonResult == 0;

        public void ShowNotificationDialogWithClose(string title, string message) => ShowNotificationDialogWithClose(title, message, null);

        public void ShowNotificationDialogWithClose(string title, string message, string details) => Ask(title, message, details, new[] { Labels.Close });

        public void ShowNotificationDialogWithOK(string title, string message) => ShowNotificationDialogWithOK(title, message, null);

        public void ShowNotificationDialogWithOK(string title, string message, string details) => Ask(title, message, details, new[] { Labels.OK });

        public Option<T> ShowNotificationDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction)
            => ShowNotificationDialog(title, message, details, customAction, Labels.Cancel, null, null);

        public Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction)
            => ShowNotificationDialog(title, message, null, customAction, Labels.Cancel, null, null);

        public Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction, string cancelLabel)
            => ShowNotificationDialog(title, message, null, customAction, cancelLabel, null, null);

        /// <summary>
        /// This overload takes details before message, unlike the one above. They are passed back
        /// in the called overload's own order, so Ask still gets the message as its message.
        /// </summary>
        public Option<T> ShowNotificationDialog<T>(string title, string details, string message, Tuple<string, Func<T>> customAction, string cancelLabel)
            => ShowNotificationDialog(title, message, details, customAction, cancelLabel, null, null);

        /// <summary>
        /// The delegate only returns true, so the result is Some(true) for the custom button and
        /// None for Cancel or a close.
        /// </summary>
        public Option<bool> ShowNotificationDialog(string title, string message, string details, string customActionLabel)
            => ShowNotificationDialog(title, message, details, Tuple.Create(customActionLabel, (Func<bool>)(() => true)));

        /// <summary>
        /// A suppression setting already true skips the dialog (nothing is run); otherwise the box
        /// is shown and its state goes to the setting and the callback.
        /// </summary>
        public Option<T> ShowNotificationDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction, string cancelLabel, string suppressionSetting, Action<bool> suppressionChangedAction)
        {
            // When the suppression setting is already true, the method returns None without
            // showing anything or calling the callback. An absent setting is read as false.
            if (suppressionSetting != null && ConfigurationManager.GetSettingValue(suppressionSetting, false))
                return Option<T>.None();
            Action<bool> changed = null;
            // changed stays null when neither a setting nor a callback is given, and then Ask
            // shows no checkbox. When both are given, the setting is written first and the
            // callback runs after it.
            if (suppressionSetting != null || suppressionChangedAction != null)
                changed = b =>
                {
                    if (suppressionSetting != null)
                        ConfigurationManager.SetSettingValue(suppressionSetting, b);
                    suppressionChangedAction?.Invoke(b);
                };
            // A null cancelLabel falls back to Labels.Cancel.
            return Act(Ask(title, message, details, new[] { customAction.Item1, cancelLabel ?? Labels.Cancel }, suppressChanged: changed), customAction);
        }

        public Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction, string cancelLabel, string suppressionSetting, Action<bool> suppressionChangedAction, object contentControl, string contentCommandLabel, Action contentAction)
            => ShowNotificationDialog(title, message, null, customAction, cancelLabel, suppressionSetting, suppressionChangedAction);

        public Option<T> ShowCommandLinkDialog<T>(string title, string message, string footerText, List<Tuple<string, Func<T>>> customActions, Action<bool> suppressChangedAction = null)
        {
            // The buttons are the action labels in list order, so the index from Show picks the
            // delegate directly.
            var result = Ask(title, message, footerText, customActions.Select(a => a.Item1).ToArray(), commandLinks: true, suppressChanged: suppressChangedAction);
            // Ask only returns an index already checked against the button count, so
            // customActions[i] stays in range. A closed dialog gives None.
            return result.CustomButtonResult is int i ? Option<T>.Some(customActions[i].Item2()) : Option<T>.None();
        }

        public IInteractiveNotificationResult ShowCommandLinkDialogResult(string title, string message, string footerText, string[] customButtons)
            => Ask(title, message, footerText, customButtons, commandLinks: true);

        public void ShowErrorDialog(string title, string message) => ShowErrorDialog(title, message, (string)null);

        public void ShowErrorDialog(string title, string message, string details) => Ask(title, message, details, new[] { Labels.OK }, NotificationIconNames.Error);

        /// <summary>
        /// Error icon, with the action first and Close second, so Act runs the action only for the
        /// first button.
        /// </summary>
        public Option<T> ShowErrorDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction)
            => Act(Ask(title, message, details, new[] { customAction.Item1, Labels.Close }, NotificationIconNames.Error), customAction);

        public Option<T> ShowErrorDialog<T>(string title, string message, Tuple<string, Func<T>> customAction)
            => ShowErrorDialog(title, message, null, customAction);

        public void PushFlagNotification(IFlagNotification notification)
        {
            // Checked before anything is queued on the UI thread. A notification is dropped when
            // it is flagged DismissedForever or when its named setting is true. A null setting
            // name skips the lookup, because && binds tighter than ||.
            if (notification.DismissedForever || notification.DismissForeverSettingName != null && ConfigurationManager.GetSettingValue(notification.DismissForeverSettingName, false))
                return;
            OnUiThread(() =>
            {
                // The Uid check runs inside the queued action, so it sees the list as it stands
                // when the add happens. A second object with the same Uid is neither listed nor
                // subscribed.
                if (FlagNotifications.Any(n => n.Uid == notification.Uid))
                    return;
                // Subscribing before the add ties the listed item to Dismissed, which both unhooks
                // it and removes it.
                notification.DismissRequested += Dismissed;
                FlagNotifications.Add(notification);
            });
        }

        /// <summary>
        /// Dismisses a flag notification (which records its setting) and takes it off the list, whether
        /// or not it raises DismissRequested itself.
        /// </summary>
        public async Task DismissFlagNotification(IFlagNotification notification, bool forever = false)
        {
            await notification.Dismiss(forever);
            // Dismissed is called directly after the await. If the notification also raised
            // DismissRequested, this second pass removes a handler that is already gone and finds
            // nothing to remove, which leaves the list unchanged.
            Dismissed(notification, EventArgs.Empty);
        }

        private void Dismissed(object sender, EventArgs e)
        {
            // The hard cast means the sender has to be the IFlagNotification itself; any other
            // object makes the cast throw.
            var notification = (IFlagNotification)sender;
            notification.DismissRequested -= Dismissed;
            OnUiThread(() => FlagNotifications.Remove(notification));
        }

        /// <summary>
        /// Reads the collection's count as it is now, without going through OnUiThread.
        /// </summary>
        public int FlagNotificationCount => FlagNotifications.Count;

        /// <summary>
        /// Returns at once whether the condition holds now; the notification follows after the delay
        /// if it still holds then, and updateCondition hears that it was shown.
        /// </summary>
        public bool PushFlagNotificationConditional(IFlagNotification notification, Func<bool> displayCondition, Action<bool> updateCondition, int delay)
        {
            // The condition is checked twice: once now, for the return value, and again when the
            // delay ends, before pushing. A condition that turns false in between gives true here
            // but no notification.
            if (!displayCondition())
                return false;
            // A negative delay is clamped to 0. For example, -1, which Task.Delay would treat as
            // an endless wait, becomes no wait. The continuation is not awaited, so the caller
            // never sees its exceptions.
            Task.Delay(Math.Max(delay, 0)).ContinueWith(_ =>
            {
                if (!displayCondition())
                    return;
                PushFlagNotification(notification);
                // Only true is ever passed, and it is passed after the push call even when
                // PushFlagNotification dropped the notification as dismissed or as a duplicate.
                updateCondition?.Invoke(true);
            });
            return true;
        }
    }
}
