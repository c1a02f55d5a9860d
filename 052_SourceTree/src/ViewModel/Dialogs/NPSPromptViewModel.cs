/*
 * A dismissable notification collects a rating, feedback text, role and contact consent, then
 * passes them to the injected NPS service. Rating starts at -1, meaning none is chosen, and one
 * observable built from it drives both HasRating and whether SendNPSFeedbackCommand can run.
 * Sending through the command marks the prompt as submitted, waits five seconds and raises
 * DismissRequested. Dismiss sends a chosen rating with the last argument false, but only when
 * nothing has been sent and nothing is being sent.
 */
using System;
using System.ComponentModel;
using System.Reactive.Linq;
using System.Threading.Tasks;
using SourceTree.Analytics;
using SourceTree.Localisation;
using SourceTree.Notifications;
using SourceTree.View.Notifications;
using SourceTree.ViewModel.Utils;
using ReactiveUI;

namespace SourceTree.ViewModel.Dialogs
{
    [TypeConverter(typeof(ViewModelToViewConverter<NPSPromptViewModel, NPSDialogView>))]
    public class NPSPromptViewModel : ReactiveUI.ReactiveObject, IFlagNotification
    {
        public event EventHandler DismissRequested;

        public Guid Uid { get; } = new Guid("8C5B680A-61DC-47E1-BBEA-99733DC17FE0");

        IAnalyticsNPSService _npsService;
        bool _didSubmitFeedback;

        private readonly ObservableAsPropertyHelper<bool> _hasRating;
        private readonly ObservableAsPropertyHelper<bool> _isSubmittingFeedback;

        public NPSPromptViewModel(IAnalyticsNPSService npsService)
        {
            Require.ArgumentNotNull(() => npsService);
            this._npsService = npsService;

            // The -1 sentinel is the only value counted as no rating, so any other value,
            // including 0, enables the command.
            var ratingSelected = this
                .WhenAny(vm => vm.Rating, rating => rating.Value != -1);

            this._hasRating = ratingSelected
                .ToProperty(this, vm => vm.HasRating);

            SendNPSFeedbackCommand = ReactiveCommand.CreateFromTask(SubmitFeedbackAsync, ratingSelected);

            // IsExecuting stays true for all of SubmitFeedbackAsync, including the five-second
            // delay, so Dismiss does nothing during that time.
            this._isSubmittingFeedback = this.SendNPSFeedbackCommand.IsExecuting
                .ToProperty(this, vm => vm.IsSubmittingFeedback);
        }

        private async Task SubmitFeedbackAsync()
        {
            // The last argument is true here and false in Dismiss, which tells the service which
            // path sent the rating.
            await _npsService.SubmitNPSAsync(Rating, Feedback, OkayToContact, Role, true).ConfigureAwait(true);
            DidSubmitFeedback = true;
            // The prompt stays visible for five seconds after sending before asking to be closed.
            await Task.Delay(5000);
            DismissRequested?.Invoke(this, EventArgs.Empty);
        }

        bool _okayToContact;
        public bool OkayToContact
        {
            get { return this._okayToContact; }
            set { this.RaiseAndSetIfChanged(ref this._okayToContact, value); }
        }

        public async Task Dismiss(bool forever = false)
        {
            // Both checks stop a manual dismiss from sending a second report after, or during, a
            // submission through the command.
            if (!_didSubmitFeedback && !IsSubmittingFeedback)
            {
                if (HasRating) await _npsService.SubmitNPSAsync(Rating, Feedback, OkayToContact, Role, false);
                // When forever is set, the service is disabled before the prompt is dismissed.
                if (forever) await _npsService.SetEnabled(false);
                await _npsService.DismissPrompt();
            }
        }

        public string DismissForeverSettingName { get; }
        /// <summary>
        /// Dismissing forever is offered only after the service has counted three or more
        /// cancellations.
        /// </summary>
        public bool CanDismissForever => _npsService.NPSCancelCount >= 3;
        public bool DismissedForever => !_npsService.IsEnabled;

        public int Rating
        {
            get { return _rating; }
            set { this.RaiseAndSetIfChanged(ref _rating, value); }
        }
        /// <summary>
        /// -1 marks that no rating has been picked yet.
        /// </summary>
        int _rating = -1;

        public string Role
        {
            get { return _role; }
            set { this.RaiseAndSetIfChanged(ref _role, value); }
        }
        string _role = "";

        public bool DidSubmitFeedback
        {
            get { return _didSubmitFeedback; }
            private set { this.RaiseAndSetIfChanged(ref _didSubmitFeedback, value); }
        }

        public ReactiveCommand<System.Reactive.Unit, System.Reactive.Unit> SendNPSFeedbackCommand { get; }

        /// <summary>
        /// True if they have selected a rating.
        /// </summary>
        public bool HasRating => this._hasRating.Value;

        /// <summary>
        /// True if we're submitting the feedback.
        /// </summary>
        public bool IsSubmittingFeedback => this._isSubmittingFeedback.Value;

        public string Feedback
        {
            get { return this._feedback; }
            set { this.RaiseAndSetIfChanged(ref this._feedback, value); }
        }
        string _feedback = "";

        public string Title => SourceTree.Localisation.Labels.NPSTitle;

        public string Message => SourceTree.Localisation.Messages.NPSPromptMsg;
    }
}
