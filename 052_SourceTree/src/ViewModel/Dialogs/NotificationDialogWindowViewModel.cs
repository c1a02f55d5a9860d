/*
 * Backs a notification dialog whose view binds to a title, a message, optional extra content with
 * its own command, an optional suppression callback and two buttons. The cancel button closes the
 * dialog with DialogResult false. The custom button is shown and enabled only when a non-blank
 * custom label was given, and it closes the dialog with DialogResult true. Most visibility flags
 * are derived from which constructor arguments were null, so they are fixed once the object is
 * built. The custom-command flag is the exception: it follows CustomCommandLabel.
 */
using SourceTree.Localisation;
using SourceTree.View.Utils;
using SourceTree.ViewModel.Utils;
using System.Windows;

namespace SourceTree.ViewModel.Dialogs
{
    public class NotificationDialogWindowViewModel : CommandSink
    {
        /// <summary>
        /// The constructor always overwrites this initial value, either with the label it was given
        /// or with Labels.CancelButton.
        /// </summary>
        private string _cancelCommandLabel = Labels.Cancel;
        private string _customCommandLabel;
        private bool? _dialogResult;
        private bool _displayCustomCommand;
        private string _message;
        private string _title;

        public NotificationDialogWindowViewModel(string title, string message, object contentControl, RelayCommand contentCommand, string contentCommandLabel, string customCommandLabel, string cancelCommandLabel, RelayCommand suppressionChangedCommand)
        {
            this.CancelCommand = new RelayCommand(p => this.Cancel(p as Window), p => true);
            this.ContentCommand = contentCommand;
            // This command can execute only while DisplayCustomCommand is true, and that flag is
            // driven by the CustomCommandLabel setter.
            this.CustomCommand = new RelayCommand(p => this.RunCustomAction(p as Window), p => this.DisplayCustomCommand);
            this.Title = title;
            this.Message = message;

            // A blank or null custom label is skipped, which leaves DisplayCustomCommand at its
            // default of false, so the custom button stays hidden and disabled.
            if(!string.IsNullOrWhiteSpace(customCommandLabel))
            {
                this.CustomCommandLabel = customCommandLabel;
            }

            if(!string.IsNullOrWhiteSpace(cancelCommandLabel))
            {
                this.CancelCommandLabel = cancelCommandLabel;
            }
            else
            {
                this.CancelCommandLabel = Labels.CancelButton;
            }

            if(contentControl != null)
            {
                this.ContentControl = contentControl;
            }

            this.ContentCommandLabel = contentCommandLabel;
            this.SuppressionChangedCommand = suppressionChangedCommand;
            // The suppression UI is shown only when a callback was supplied to receive suppression
            // changes.
            this.DisplaySuppression = this.SuppressionChangedCommand != null;
        }

        public RelayCommand CancelCommand { get; }

        public RelayCommand ContentCommand { get; }

        public RelayCommand CustomCommand { get; }

        public bool DisplayCustomCommand
        {
            get { return this._displayCustomCommand; }
            set { this.SetProperty<bool>(ref this._displayCustomCommand, value, nameof(this.DisplayCustomCommand)); }
        }

        public string CustomCommandLabel
        {
            get { return this._customCommandLabel; }
            // After storing the value, this setter re-derives DisplayCustomCommand: "Retry" makes
            // it true, while null or whitespace makes it false.
            set
            {
                this.SetProperty<string>(ref this._customCommandLabel, value, nameof(this.CustomCommandLabel));
                if(!string.IsNullOrWhiteSpace(this._customCommandLabel))
                {
                    this.DisplayCustomCommand = true;
                }
                else
                {
                    this.DisplayCustomCommand = false;
                }
            }
        }

        /// <summary>
        /// Cancel is the default button only when no custom button is shown.
        /// </summary>
        public bool CancelIsDefault { get { return !this.DisplayCustomCommand; } }

        public string CancelCommandLabel
        {
            get { return this._cancelCommandLabel; }
            set { this.SetProperty<string>(ref this._cancelCommandLabel, value, nameof(this.CancelCommandLabel)); }
        }

        public string Title
        {
            get { return this._title; }
            set { this.SetProperty<string>(ref this._title, value, nameof(this.Title)); }
        }

        public string Message
        {
            get { return this._message; }
            set { this.SetProperty<string>(ref this._message, value, nameof(this.Message)); }
        }

        public bool? DialogResult
        {
            get { return this._dialogResult; }
            set { this.SetProperty<bool?>(ref this._dialogResult, value, nameof(this.DialogResult)); }
        }

        public string Result { get; private set; }

        /// <summary>
        /// The result is set before the window is closed, so it is already in place when the close
        /// happens.
        /// </summary>
        private void RunCustomAction(Window window)
        {
            this.DialogResult = true;
            this.CloseWindow(window);
        }

        private void Cancel(Window window)
        {
            this.DialogResult = false;
            this.CloseWindow(window);
        }

        /// <summary>
        /// Both command lambdas pass their parameter through "as Window", so a parameter that is
        /// not a Window arrives here as null. In that case the result is still recorded, but no
        /// window is closed.
        /// </summary>
        private void CloseWindow(Window window)
        {
            if(window != null)
            {
                window.Close();
            }
        }

        public object ContentControl { get; }
        public string ContentCommandLabel { get; }

        /// <summary>
        /// These flags come from get-only properties set in the constructor, so they cannot change
        /// after construction.
        /// </summary>
        public bool DisplayContent { get { return ContentControl != null; } }
        public bool DisplayContentCommand { get { return ContentCommand != null; } }

        public RelayCommand SuppressionChangedCommand { get; }
        public bool IsSuppressed { get { return false; } }
        public bool DisplaySuppression { get; }
    }
}
