/*
 * Backs the dialog that creates or edits one custom action. The bound Action object is edited in
 * place, and OkCommand runs Confirm, which validates it and sets DialogResult to true only when
 * every check passes. A copy taken at construction lets Confirm tell whether anything changed at
 * all. It also lets Confirm tell whether the shortcut or caption differs from before, so the
 * uniqueness checks run only on changed values. Shortcuts are checked against a fixed reserved
 * list and against the existing actions, captions against the existing actions only. Each failure
 * shows an error dialog and leaves DialogResult unset.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Windows.Input;
using SourceTree.CustomActions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Notifications;
using SourceTree.Utils;
using SourceTree.View.Utils;

namespace SourceTree.ViewModel
{
    public class CustomActionWindowViewModel : Notifier
    {
        private bool? _dialogResult;
        private readonly ObservableCollection<CustomAction> _existingActions;
        /// <summary>
        /// Snapshot of Action as it stood when the dialog opened; Confirm compares against it, and
        /// nothing here edits it afterwards.
        /// </summary>
        private readonly CustomAction _originalAction;
        private CustomAction _action;
        private ICommand _browseScriptCommand;
        private ICommand _okCommand;
        private ICommand _cancelCommand;
        public INotificationsManager NotificationsManager { get; }

        public CustomActionWindowViewModel(INotificationsManager notificationsManager, CustomAction action, ObservableCollection<CustomAction> existingActions)
        {
            Require.ArgumentNotNull(() => notificationsManager);

            NotificationsManager = notificationsManager;
            // A null action starts a new, empty one; otherwise edits made through the bindings
            // land on the caller's own instance, not on a copy.
            Action = action == null ? new CustomAction() : action;
            _existingActions = existingActions;
            // Cloned only after Action is assigned, so the snapshot holds the starting values,
            // also for a freshly created action.
            _originalAction = (CustomAction) Action.Clone();
        }

        /// <summary>
        /// Null while the dialog is open; true after a successful Confirm, false after Cancel.
        /// </summary>
        public bool? DialogResult
        {
            get { return _dialogResult; }
            set { SetProperty(ref _dialogResult, value); }
        }

        public CustomAction Action
        {
            get { return _action; }
            set { SetProperty(ref _action, value); }
        }

        public ICommand BrowseScriptCommand
        {
            // Each command is created on first read and then reused, so every binding gets the
            // same instance.
            get { return _browseScriptCommand ?? (_browseScriptCommand = new RelayCommand(p => BrowseScript())); }
        }

        public ICommand OkCommand
        {
            get { return _okCommand ?? (_okCommand = new RelayCommand(p => Confirm())); }
        }

        public ICommand CancelCommand
        {
            get { return _cancelCommand ?? (_cancelCommand = new RelayCommand(p => Cancel())); }
        }

        /// <summary>
        /// Runs its checks in a fixed order and stops at the first failure: blank caption, blank
        /// target, an early accept for unchanged input, then shortcut and caption uniqueness.
        /// </summary>
        private void Confirm()
        {
            if (string.IsNullOrWhiteSpace(Action.Caption))
            {
                NotificationsManager.ShowErrorDialog(Messages.ValidationErrorTitle, Messages.CustomActionMenucaptionBlankMsg);
                return;
            }
            if (string.IsNullOrWhiteSpace(Action.Target))
            {
                NotificationsManager.ShowErrorDialog(Messages.ValidationErrorTitle, Messages.CustomActionScriptBlankMsg);
                return;
            }

            // An action identical to the snapshot is accepted at once, skipping the uniqueness
            // checks and the caption trim below.
            if (isUnchanged(Action, _originalAction))
            {
                DialogResult = true;
                return;
            }

            var newShortcut = Action.ShortcutKey?.Trim();
            var originalShortcut = _originalAction.ShortcutKey?.Trim();
            var newCaption = Action.Caption.Trim();
            // The new caption is known to be non-blank here, but the snapshot's caption can be
            // null, hence the null-conditional.
            var originalCaption = _originalAction.Caption?.Trim();

            var reservedShortcuts =
                new List<string>
                {
                    "Ctrl+N",
                    "Ctrl+O",
                    "Alt+F4",
                    "Ctrl+Z",
                    "Ctrl+Y",
                    "Ctrl+X",
                    "Ctrl+C",
                    "Ctrl+V",
                    "Ctrl+A",
                    "Shift+Ctrl+O",
                    "Shift+Alt+T",
                    "Ctrl+D",
                    "Ctrl+Shift+Plus",
                    "Ctrl+Del",
                    "Ctrl+Shift+Minus",
                    "Ctrl+Shift+Alt+Plus",
                    "Shift+Alt+C",
                    "Shift+Ctrl+R",
                    "Shift+Alt+L",
                    "Shift+Alt+B",
                    "Shift+Ctrl+,",
                    "Shift+Alt+R",
                    "Shift+Ctrl+C",
                    "Shift+Alt+C",
                    "Shift+Ctrl+S",
                    "Shift+Ctrl+P",
                    "Shift+Ctrl+L",
                    "Shift+Ctrl+F",
                    "Shift+Ctrl+U",
                    "Shift+Ctrl+B",
                    "Shift+Alt+F",
                    "Shift+Ctrl+M",
                    "Shift+Ctrl+T",
                    "F5",
                    "Ctrl+Tab",
                    "Shift+Ctrl+Tab",
                    "Ctrl+1",
                    "Ctrl+2",
                    "Ctrl+3",
                    "Ctrl+B"
                };

            // The shortcut checks run only when the trimmed shortcut differs from the original
            // ignoring case, so changing " ctrl+b" to "Ctrl+B" skips them; two nulls also count as
            // equal.
            if (!string.Equals(newShortcut, originalShortcut, StringComparison.OrdinalIgnoreCase))
            {
                var inUse = reservedShortcuts.Any(s => string.Equals(s.Trim(), newShortcut, StringComparison.OrdinalIgnoreCase));
                // A blank shortcut passes this check; reserved entries are matched by trimmed text
                // ignoring case, so "ctrl+c" is rejected just like "Ctrl+C".
                if (!string.IsNullOrWhiteSpace(newShortcut) && inUse)
                {
                    NotificationsManager.ShowErrorDialog(Messages.ValidationErrorTitle, Messages.CustomActionUniqueReservedShortcutKeyMsg);
                    return;
                }

                // The action being edited is skipped by reference, because the clone stored in
                // _originalAction is not the instance in the list. A blank shortcut never clashes.
                inUse = !string.IsNullOrWhiteSpace(newShortcut) && _existingActions.Any(a => !ReferenceEquals(a, _originalAction) && string.Equals(a.ShortcutKey?.Trim(), newShortcut, StringComparison.OrdinalIgnoreCase));
                if (inUse)
                {
                    NotificationsManager.ShowErrorDialog(Messages.ValidationErrorTitle, Messages.CustomActionUniqueShortcutKeyMsg);
                    return;
                }
            }


            // As with shortcuts, caption uniqueness is tested only when the trimmed caption
            // differs from the original ignoring case, so renaming "Build" to " build " does not
            // trigger it.
            if (!string.Equals(newCaption, originalCaption, StringComparison.OrdinalIgnoreCase))
            {
                var inUse = _existingActions.Any(a =>!ReferenceEquals(a, _originalAction) &&  string.Equals(a.Caption?.Trim(), newCaption, StringComparison.OrdinalIgnoreCase));
                if (inUse)
                {
                    NotificationsManager.ShowErrorDialog(Messages.ValidationErrorTitle, Messages.CustomActionUniqueMenuCaptionMsg);
                    return;
                }
            }

            // Writes the trimmed caption back, so an accepted changed action keeps no leading or
            // trailing spaces that the comparisons above ignored.
            Action.Caption = newCaption;

            DialogResult = true;
        }


        /// <summary>
        /// Compares field by field, ignoring case for the strings but, unlike Confirm, without
        /// trimming; a null on either side counts as changed. "Build " against "Build" is therefore
        /// a change.
        /// </summary>
        private bool isUnchanged(CustomAction newAction, CustomAction originalAction)
        {
            if (originalAction == null || newAction == null)
                return false;

            return
                string.Equals(originalAction.Caption, newAction.Caption, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(originalAction.Target, newAction.Target, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(originalAction.Parameters, newAction.Parameters, StringComparison.OrdinalIgnoreCase) &&
                string.Equals(originalAction.ShortcutKey, newAction.ShortcutKey, StringComparison.OrdinalIgnoreCase) &&
                originalAction.ShowFullOutput == newAction.ShowFullOutput &&
                originalAction.IsSilent == newAction.IsSilent;
        }

        /// <summary>
        /// Only marks a dialog that has no result yet; a result already set, such as true from
        /// Confirm, is kept.
        /// </summary>
        private void Cancel()
        {
            if (!DialogResult.HasValue)
                DialogResult = false;
        }

        private void BrowseScript()
        {
            // File-dialog filter syntax: display text and semicolon-separated patterns alternate
            // between pipes.
            const string filter = "Executable files (*.exe, *.com, *.bat, *.cmd)|*.exe;*.com;*.bat;*.cmd|" +
                                  "All files (*.*)|*.*";

            string path = WindowsOSHelper.BrowseForFile(Messages.BrowseScriptTargetTitle, null, null, filter);
            // An empty or null path leaves the current target unchanged.
            if (!String.IsNullOrEmpty(path))
                Action.Target = path;
        }
    }
}
