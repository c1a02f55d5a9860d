/*
 * Defines the dialog and notification contract. Modal dialogs return a string-based
 * INotificationResult, an IInteractiveNotificationResult with a nullable button number, a bool, or
 * an Option<T> whose type comes from a labelled Func<T> custom action. Flag notifications are
 * pushed as objects and counted. Overloads layer optional details text, cancel labels, suppression
 * settings and Action<bool> callbacks onto the same title-and-message core. The trailing enum
 * lists icon names with fixed uint values.
 */
using System;
using System.Collections.Generic;
using SourceTree.Api.Utils;
using SourceTree.Utils;

namespace SourceTree.Notifications
{
    [ExperimentalApi()]
    public interface INotificationsManager
    {

        /* Sometimes its useful to be able to show different information, be able to show more/different details etc so this is an interactive dialog that will allow for
           this; it also allows for specifying custom buttons, and icons (conforming to the provided list.  These static items also have the bonus of being pre-translated
           for the current language/culture. */
        IInteractiveNotificationResult ShowInteractiveDialog(String title, String mainInstruction, String content, String[] customButtons, String icon);

        /// <summary>
        /// Marked Obsolete, so callers get a compiler warning;
        /// MaybeShowNotificationDialogWithYesConfirmation below takes exactly the same parameters
        /// and return type.
        /// </summary>
        [Obsolete]
        INotificationResult MaybeShowSuppressedMessageBoxYesNo(String title, String message, bool suppressOption, Action<bool> suppressChangedAction);

        INotificationResult MaybeShowNotificationDialogWithYesConfirmation(String title, String message, bool suppressOption, Action<bool> suppressChangedAction);

        /// <summary>
        /// Also Obsolete; MaybeShowNotificationDialog takes the same four parameters and returns
        /// the same result type.
        /// </summary>
        [Obsolete]
        INotificationResult MaybeShowSuppressedMessageBoxCancel(String title, String message, bool suppressOption, Action<bool> suppressChangedAction);

        INotificationResult MaybeShowNotificationDialog(String title, String message, bool suppressOption, Action<bool> suppressChangedAction);

        /// <summary>
        /// Unlike the Maybe-prefixed members above, this one takes an array of custom button labels
        /// and a defaultButton string, while keeping the suppressOption flag and Action&lt;bool&gt;
        /// callback.
        /// </summary>
        INotificationResult MaybeShowSuppressedMessageBox(string title, string message, string[] customButtons, bool suppressOption, Action<bool> suppressChangedAction, string defaultButton);

        void ShowNotificationDialog(string title, string message);

        bool ShowNotificationDialogWithOKConfirmation(string title, string message);

        bool ShowNotificationDialogWithOKConfirmation(string title, string message, string details);

        bool ShowNotificationDialogWithYesConfirmation(string title, string message);

        bool ShowNotificationDialogWithYesConfirmation(string title, string message, string details);

        void ShowNotificationDialogWithClose(string title, string message);

        void ShowNotificationDialogWithClose(string title, string message, string details);

        void ShowNotificationDialogWithOK(string title, string message);

        void ShowNotificationDialogWithOK(string title, string message, string details);

        void ShowNotificationDialog(string title, string message, string details);

        /// <summary>
        /// Each generic overload pairs a button label with a Func&lt;T&gt;, and the returned
        /// Option&lt;T&gt; uses that same T, so the result type is fixed by the action passed in.
        /// </summary>
        Option<T> ShowNotificationDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction);

        Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction);

        Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction, string cancelLabel);

        /// <summary>
        /// Here the second parameter is details and the third is message, the reverse of the
        /// neighbouring overloads, so positional string arguments must follow this order.
        /// </summary>
        Option<T> ShowNotificationDialog<T>(string title, string details, string message, Tuple<string, Func<T>> customAction, string cancelLabel);

        /// <summary>
        /// The non-generic form takes just a label string instead of a Tuple and returns
        /// Option&lt;bool&gt;.
        /// </summary>
        Option<bool> ShowNotificationDialog(string title, string message, string details, string customActionLabel);

        /// <summary>
        /// Adds a suppression setting name and an Action&lt;bool&gt; callback; the next overload
        /// also takes an object content control with its own command label and Action.
        /// </summary>
        Option<T> ShowNotificationDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction, string cancelLabel, string suppressionSetting, Action<bool> suppressionChangedAction);

        Option<T> ShowNotificationDialog<T>(string title, string message, Tuple<string, Func<T>> customAction, string cancelLabel, string suppressionSetting, Action<bool> suppressionChangedAction, object contentControl, string contentCommandLabel, Action contentAction);

        /// <summary>
        /// customActions is a List of label and Func&lt;T&gt; pairs; suppressChangedAction defaults
        /// to null, so callers may omit it.
        /// </summary>
        Option<T> ShowCommandLinkDialog<T>(string title, string message, string footerText, List<Tuple<string, Func<T>>> customActions, Action<bool> suppressChangedAction = null);

        /// <summary>
        /// Same title, message and footer as ShowCommandLinkDialog but with plain string labels,
        /// returning the interactive result instead of Option&lt;T&gt;.
        /// </summary>
        IInteractiveNotificationResult ShowCommandLinkDialogResult(string title, string message, string footerText, string[] customButtons);

        void ShowErrorDialog(string title, string message);

        void ShowErrorDialog(string title, string message, string details);

        Option<T> ShowErrorDialog<T>(string title, string message, string details, Tuple<string, Func<T>> customAction);

        Option<T> ShowErrorDialog<T>(string title, string message, Tuple<string, Func<T>> customAction);

        void PushFlagNotification(IFlagNotification notification);

        int FlagNotificationCount { get; }

        /// <summary>
        /// Takes a Func&lt;bool&gt; display condition, an Action&lt;bool&gt; update callback and an
        /// int delay, and returns bool instead of nothing like PushFlagNotification.
        /// </summary>
        bool PushFlagNotificationConditional(IFlagNotification notification, Func<bool> displayCondition, Action<bool> updateCondition, int delay);
    }

    /// <summary>
    /// Backed by uint with None at zero, so default(NotificationIconNames) is None; casts to and
    /// from uint use these explicit values, so changing one changes what a stored number maps to.
    /// </summary>
    public enum NotificationIconNames : uint
    {
        None = 0x00,
        Shield = 0xFFFC,
        Information = 0xFFFD,
        Error = 0xFFFE,
        Warning = 0xFFFF
    }
}
