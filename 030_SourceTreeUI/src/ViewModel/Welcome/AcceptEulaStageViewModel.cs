/*
 * Drives the onboarding stage where the user accepts the licence agreement and chooses whether to
 * share analytics. The constructor seeds both checkboxes from stored settings and writes the
 * analytics choice back on every change. It also derives NextButtonEnabled from the EULA checkbox
 * through a ReactiveUI property helper. Finish stores all choices in one batch, saves them,
 * records the agreement in analytics and completes the stage. LinkCommand opens links from the
 * panel in the web browser.
 */
using System;
using System.ComponentModel;
using System.ComponentModel.Composition;
using System.Reactive.Linq;
using ReactiveUI;
using SourceTree.Accounts;
using SourceTree.Analytics;
using SourceTree.Configuration;
using SourceTree.Licence;
using SourceTree.Localisation;
using SourceTree.Notifications;
using SourceTree.Utils;
using SourceTree.ViewModel.Utils;
using System.Configuration;
using SourceTree.UI.View.Welcome;

namespace SourceTree.UI.ViewModel.Welcome
{
    [Export(typeof(IStage))]
    [TypeConverter(typeof(ViewModelToViewConverter<AcceptEulaStageViewModel, AcceptEulaStagePanel>))]
    public class AcceptEulaStageViewModel: AbstractStage
    {
        #region Private Fields

        private bool _analyticsHasAgreed;
        private bool _agreedToEula;
        /// <summary>
        /// Backs NextButtonEnabled and tracks AgreedToEULA, so the stage can only advance while the
        /// agreement box is ticked.
        /// </summary>
        private readonly ObservableAsPropertyHelper<bool> _nextButtonEnabled;

        #endregion

        [ImportingConstructor]
        public AcceptEulaStageViewModel(INotificationsManager notificationsManager,
                                    IConfigurationManager configurationManager,
                                    IAnalyticsDataManager analyticsDataManager,
                                    ILicenceManager licenceManager) : 
                                        base(notificationsManager, configurationManager, analyticsDataManager)
        {

            LicenceManager = licenceManager;

            //Allow SourceTree to write to the .hgrc and .gitconfig files in the user profile directory
            ConfigurationManager.SetSettingValue("AllowModifyConfigFiles", true);

            // Agreement counts only when the stored version equals the current EulaVersion, so a
            // user who accepted an older agreement sees the box unticked again. The second
            // argument is the value used when no version is stored.
            AgreedToEULA = ConfigurationManager.GetSettingValue("AgreedToEULAVersion", 20151231).Equals(LicenceManager.EulaVersion);
            // With no stored choice, analytics starts opted in.
            AnalyticsHasAgreed = ConfigurationManager.GetSettingValue("AnalyticsHasAgreed", true);

            // WhenAnyValue emits the current value when subscribed as well as each later change,
            // so the setting is written once here and then again every time the checkbox toggles,
            // independent of Finish.
            this.WhenAnyValue(vm => vm.AnalyticsHasAgreed).Subscribe(didAgree =>
                {
                    ConfigurationManager.SetSettingValue("AnalyticsHasAgreed", didAgree);
                });

            //NextButtonEnabled
            _nextButtonEnabled = this.WhenAnyValue(vm => vm.AgreedToEULA)
                    .ToProperty(this, vm => vm.NextButtonEnabled, initialValue: false);

            // The command only echoes its parameter; the subscription below receives that value
            // and does the opening, ignoring anything that is not a Uri.
            LinkCommand = ReactiveCommand.Create<object, object>(param => param);
            LinkCommand.Subscribe(param =>
                {
                    var targetUri = param as Uri;
                    if (targetUri != null)
                    {
                        if (targetUri.Scheme == "file")
                        {
                            WindowsOSHelper.OpenWebBrowser(targetUri.AbsoluteUri.Substring(8), NotificationsManager);
                        }
                        else
                        {
                            WindowsOSHelper.OpenWebBrowser(targetUri.AbsoluteUri, NotificationsManager);
                        }
                    }
                });
        }

        #region Properties

        public ILicenceManager LicenceManager { get; }

        public bool AnalyticsHasAgreed
        {
            get { return _analyticsHasAgreed; }
            set { this.RaiseAndSetIfChanged(ref _analyticsHasAgreed, value); }
        }

        public bool AgreedToEULA
        {
            get { return _agreedToEula; }
            set { this.RaiseAndSetIfChanged(ref _agreedToEula, value); }
        }

        #endregion

        #region Commands

        public ReactiveCommand<object, object> LinkCommand { get; }

        #endregion

        #region "IStage"

        public override bool NextButtonEnabled => _nextButtonEnabled.Value;

        public override int OrderIndex => 1000;

        /// <summary>
        /// Every setting is set before the single SaveSettings call, so none of them is stored
        /// until that call runs. AnalyticsDisplayOptIn is set to false alongside the analytics
        /// choice, and Complete(true) comes last so the stage ends only after the data is saved.
        /// </summary>
        public override void Finish()
        {
            ConfigurationManager.SetSettingValue("AgreedToEULA", AgreedToEULA);
            ConfigurationManager.SetSettingValue("AgreedToEULAVersion", LicenceManager.EulaVersion);
            ConfigurationManager.SetSettingValue("AnalyticsHasAgreed", AnalyticsHasAgreed);

            ConfigurationManager.SetSettingValue("AllowModifyConfigFiles", true);

            ConfigurationManager.SetSettingValue("AnalyticsDisplayOptIn", false);
            ConfigurationManager.SaveSettings();

            AnalyticsDataManager.AddInteraction("agreed_to_eula", new[] { "Source", "Welcome Wizard" });
            Complete(true);
        }

        public override System.Threading.Tasks.Task Activated()
        {
            // Marks the stage as in progress; there is no asynchronous work, so an already
            // completed task is returned.
            InProgress = true;
            return System.Threading.Tasks.Task.CompletedTask;
        }
        public override string Title => Labels.OnboardingAcceptEulaStageTitle;

        #endregion
    }
}
