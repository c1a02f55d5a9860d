/*
 * Declares each user setting as a typed property over ApplicationSettingsBase's string-keyed
 * store. Each getter casts the stored object to the property's type, and each setter writes the
 * value back under the same key, which nameof takes from the property name. DefaultSettingValue
 * gives the default as text, which is converted to the property's type. Default is the single
 * shared instance, marked synchronized so that reads and writes from several threads go through
 * the base class's lock. Changes stay in memory until the instance is saved.
 */
using System;
using System.Collections.Specialized;
using System.Configuration;
using SourceTree.Shared;

namespace SourceTree.Properties
{
    /// <summary>
    /// The application's user settings, kept in the user's settings file between runs. A setting
    /// without a declared default reads as null until it is set, so GetSettingValue callers get
    /// their own default.
    /// </summary>
    public sealed class Settings : ApplicationSettingsBase
    {
        /// <summary>
        /// Synchronized marks this same instance and returns it, so the cast back to Settings
        /// holds. Code should read Default rather than create a second Settings, because each
        /// instance keeps its own copy of the values.
        /// </summary>
        public static Settings Default { get; } = (Settings)Synchronized(new Settings());

        /// <summary>
        /// Every accessor takes its key from nameof. Renaming a property therefore changes the key
        /// it reads and writes, and values already saved under the old name are no longer read.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool AgreedToEULA { get => (bool)this[nameof(AgreedToEULA)]; set => this[nameof(AgreedToEULA)] = value; }
        /// <summary>
        /// Kept apart from AgreedToEULA: setting one leaves the other unchanged, so code that
        /// records an agreement has to write both.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int AgreedToEULAVersion { get => (int)this[nameof(AgreedToEULAVersion)]; set => this[nameof(AgreedToEULAVersion)] = value; }
        [UserScopedSetting] public bool AllowBareRepositories { get => (bool)this[nameof(AllowBareRepositories)]; set => this[nameof(AllowBareRepositories)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AllowModifyConfigFiles { get => (bool)this[nameof(AllowModifyConfigFiles)]; set => this[nameof(AllowModifyConfigFiles)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool AllowUncertifiedSSLRequests { get => (bool)this[nameof(AllowUncertifiedSSLRequests)]; set => this[nameof(AllowUncertifiedSSLRequests)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AnalyticsDisplayOptIn { get => (bool)this[nameof(AnalyticsDisplayOptIn)]; set => this[nameof(AnalyticsDisplayOptIn)] = value; }
        [UserScopedSetting] public bool AnalyticsHasAgreed { get => (bool)this[nameof(AnalyticsHasAgreed)]; set => this[nameof(AnalyticsHasAgreed)] = value; }
        /// <summary>
        /// AnalyticsLastUploadDate and LastInteractionTime are nullable DateTime, so their casts
        /// accept a stored null. LastCheckedNews, NextNPSPrompt, NPSNextRetrySubmitAttempt and
        /// AasLastSubmitted cast to the plain value type instead.
        /// </summary>
        [UserScopedSetting] public DateTime? AnalyticsLastUploadDate { get => (DateTime?)this[nameof(AnalyticsLastUploadDate)]; set => this[nameof(AnalyticsLastUploadDate)] = value; }
        /// <summary>
        /// String settings with an empty DefaultSettingValue read as an empty string rather than
        /// null once the default applies. A null check alone therefore does not catch the unset
        /// case; string.IsNullOrEmpty covers both.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string AnonymousID { get => (string)this[nameof(AnonymousID)]; set => this[nameof(AnonymousID)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ApplicationVersion { get => (string)this[nameof(ApplicationVersion)]; set => this[nameof(ApplicationVersion)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool AutomaticallyCleanUpDictionaryFiles { get => (bool)this[nameof(AutomaticallyCleanUpDictionaryFiles)]; set => this[nameof(AutomaticallyCleanUpDictionaryFiles)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool AutoStartSSHAgent { get => (bool)this[nameof(AutoStartSSHAgent)]; set => this[nameof(AutoStartSSHAgent)] = value; }
        /// <summary>
        /// The API base default ends with a slash and the site base below does not, so joining a
        /// path onto each needs different handling to avoid a doubled or missing separator.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("https://api.bitbucket.org/")] public string BitbucketHostApiBaseUrl { get => (string)this[nameof(BitbucketHostApiBaseUrl)]; set => this[nameof(BitbucketHostApiBaseUrl)] = value; }
        [UserScopedSetting, DefaultSettingValue("https://bitbucket.org")] public string BitbucketHostBaseUrl { get => (string)this[nameof(BitbucketHostBaseUrl)]; set => this[nameof(BitbucketHostBaseUrl)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DefaultEmail { get => (string)this[nameof(DefaultEmail)]; set => this[nameof(DefaultEmail)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DefaultFullName { get => (string)this[nameof(DefaultFullName)]; set => this[nameof(DefaultFullName)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DefaultProjectFolder { get => (string)this[nameof(DefaultProjectFolder)]; set => this[nameof(DefaultProjectFolder)] = value; }
        /// <summary>
        /// DiffTool and MergeTool hold DiffMergeTool values with no declared default. The settings
        /// provider has to be able to serialize that type for the values to be saved and read back.
        /// </summary>
        [UserScopedSetting] public DiffMergeTool DiffTool { get => (DiffMergeTool)this[nameof(DiffTool)]; set => this[nameof(DiffTool)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool EnableGitSupport { get => (bool)this[nameof(EnableGitSupport)]; set => this[nameof(EnableGitSupport)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool EnableHgSupport { get => (bool)this[nameof(EnableHgSupport)]; set => this[nameof(EnableHgSupport)] = value; }
        [UserScopedSetting] public bool EnableSquirrelUpdateCheck { get => (bool)this[nameof(EnableSquirrelUpdateCheck)]; set => this[nameof(EnableSquirrelUpdateCheck)] = value; }
        /// <summary>
        /// FileStatusFilter and FileStatusSort are plain ints. Nothing here limits them to a set of
        /// allowed values, so any int written is stored as given.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("9982")] public int FileStatusFilter { get => (int)this[nameof(FileStatusFilter)]; set => this[nameof(FileStatusFilter)] = value; }
        [UserScopedSetting, DefaultSettingValue("0")] public int FileStatusSort { get => (int)this[nameof(FileStatusSort)]; set => this[nameof(FileStatusSort)] = value; }
        [UserScopedSetting] public bool FirstLaunch { get => (bool)this[nameof(FirstLaunch)]; set => this[nameof(FirstLaunch)] = value; }
        [UserScopedSetting] public bool FirstLaunchSinceHgAdded { get => (bool)this[nameof(FirstLaunchSinceHgAdded)]; set => this[nameof(FirstLaunchSinceHgAdded)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool GitCheckSubmodulesOnCommit { get => (bool)this[nameof(GitCheckSubmodulesOnCommit)]; set => this[nameof(GitCheckSubmodulesOnCommit)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool GitCommitMergedChangesImmediately { get => (bool)this[nameof(GitCommitMergedChangesImmediately)]; set => this[nameof(GitCommitMergedChangesImmediately)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool GitDisableSSLChecks { get => (bool)this[nameof(GitDisableSSLChecks)]; set => this[nameof(GitDisableSSLChecks)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool GitFetchAllTags { get => (bool)this[nameof(GitFetchAllTags)]; set => this[nameof(GitFetchAllTags)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool GitFetchPrune { get => (bool)this[nameof(GitFetchPrune)]; set => this[nameof(GitFetchPrune)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string GitGlobalIgnoreFile { get => (string)this[nameof(GitGlobalIgnoreFile)]; set => this[nameof(GitGlobalIgnoreFile)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string GitHubDefaultBaseUrlOveride { get => (string)this[nameof(GitHubDefaultBaseUrlOveride)]; set => this[nameof(GitHubDefaultBaseUrlOveride)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string GitLabDefaultBaseUrlOveride { get => (string)this[nameof(GitLabDefaultBaseUrlOveride)]; set => this[nameof(GitLabDefaultBaseUrlOveride)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool GitOverwriteLocalTags { get => (bool)this[nameof(GitOverwriteLocalTags)]; set => this[nameof(GitOverwriteLocalTags)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string GitPushDefault { get => (string)this[nameof(GitPushDefault)]; set => this[nameof(GitPushDefault)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool GitRebaseTrackingBranches { get => (bool)this[nameof(GitRebaseTrackingBranches)]; set => this[nameof(GitRebaseTrackingBranches)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string GitSystemPath { get => (string)this[nameof(GitSystemPath)]; set => this[nameof(GitSystemPath)] = value; }
        /// <summary>
        /// GitWhichOne declares -1 as its default, while HgWhichOne declares none. The Git and Hg
        /// settings therefore do not start from the same value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("-1")] public int GitWhichOne { get => (int)this[nameof(GitWhichOne)]; set => this[nameof(GitWhichOne)] = value; }
        [UserScopedSetting] public bool HasCheckedForOlderInstall { get => (bool)this[nameof(HasCheckedForOlderInstall)]; set => this[nameof(HasCheckedForOlderInstall)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string HgGlobalIgnoreFile { get => (string)this[nameof(HgGlobalIgnoreFile)]; set => this[nameof(HgGlobalIgnoreFile)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string HgSystemPath { get => (string)this[nameof(HgSystemPath)]; set => this[nameof(HgSystemPath)] = value; }
        /// <summary>
        /// A StringCollection getter returns the stored collection object itself. Adding or
        /// removing items changes that object in place without going through the setter, so the
        /// change notice the base class raises on set does not fire.
        /// </summary>
        [UserScopedSetting] public StringCollection HgUserDisabledInternalExtensions { get => (StringCollection)this[nameof(HgUserDisabledInternalExtensions)]; set => this[nameof(HgUserDisabledInternalExtensions)] = value; }
        [UserScopedSetting] public StringCollection HgUserEnabledExtensions { get => (StringCollection)this[nameof(HgUserEnabledExtensions)]; set => this[nameof(HgUserEnabledExtensions)] = value; }
        [UserScopedSetting] public int HgWhichOne { get => (int)this[nameof(HgWhichOne)]; set => this[nameof(HgWhichOne)] = value; }
        /// <summary>
        /// IsPortable and PortableDataFolder are separate settings; writing one does not set or
        /// clear the other.
        /// </summary>
        [UserScopedSetting] public bool IsPortable { get => (bool)this[nameof(IsPortable)]; set => this[nameof(IsPortable)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool IsURIAssociated { get => (bool)this[nameof(IsURIAssociated)]; set => this[nameof(IsURIAssociated)] = value; }
        [UserScopedSetting] public DateTime LastCheckedNews { get => (DateTime)this[nameof(LastCheckedNews)]; set => this[nameof(LastCheckedNews)] = value; }
        [UserScopedSetting] public DateTime? LastInteractionTime { get => (DateTime?)this[nameof(LastInteractionTime)]; set => this[nameof(LastInteractionTime)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string Language { get => (string)this[nameof(Language)]; set => this[nameof(Language)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string LastSSHKeyPath { get => (string)this[nameof(LastSSHKeyPath)]; set => this[nameof(LastSSHKeyPath)] = value; }
        [UserScopedSetting] public bool LegacyAccountPersistenceServiceLoadEnabled { get => (bool)this[nameof(LegacyAccountPersistenceServiceLoadEnabled)]; set => this[nameof(LegacyAccountPersistenceServiceLoadEnabled)] = value; }
        [UserScopedSetting] public DiffMergeTool MergeTool { get => (DiffMergeTool)this[nameof(MergeTool)]; set => this[nameof(MergeTool)] = value; }
        [UserScopedSetting] public DateTime NextNPSPrompt { get => (DateTime)this[nameof(NextNPSPrompt)]; set => this[nameof(NextNPSPrompt)] = value; }
        [UserScopedSetting, DefaultSettingValue("https://id.atlassian.com")] public string NordaBexHostBaseUrl { get => (string)this[nameof(NordaBexHostBaseUrl)]; set => this[nameof(NordaBexHostBaseUrl)] = value; }
        [UserScopedSetting] public bool NotificationGettingStartedShown { get => (bool)this[nameof(NotificationGettingStartedShown)]; set => this[nameof(NotificationGettingStartedShown)] = value; }
        /// <summary>
        /// The window bounds default to the text NaN, which converts to double.NaN. Every
        /// comparison with NaN is false, so a test like width &gt; 0 fails until a real size is
        /// stored. double.IsNaN is how to spot the unset case.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("NaN")] public double MainWindowHeight { get => (double)this[nameof(MainWindowHeight)]; set => this[nameof(MainWindowHeight)] = value; }
        [UserScopedSetting, DefaultSettingValue("NaN")] public double MainWindowLeft { get => (double)this[nameof(MainWindowLeft)]; set => this[nameof(MainWindowLeft)] = value; }
        /// <summary>
        /// The screen name and window state are written independently of the four bounds, so saving
        /// only some of them leaves the set out of step.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string MainWindowScreenDeviceName { get => (string)this[nameof(MainWindowScreenDeviceName)]; set => this[nameof(MainWindowScreenDeviceName)] = value; }
        /// <summary>
        /// MainWindowState and Theme are stored as plain strings, not enums. Nothing in their type
        /// limits them to known states or names, so any text written is accepted and saved.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("Normal")] public string MainWindowState { get => (string)this[nameof(MainWindowState)]; set => this[nameof(MainWindowState)] = value; }
        [UserScopedSetting, DefaultSettingValue("NaN")] public double MainWindowTop { get => (double)this[nameof(MainWindowTop)]; set => this[nameof(MainWindowTop)] = value; }
        [UserScopedSetting, DefaultSettingValue("NaN")] public double MainWindowWidth { get => (double)this[nameof(MainWindowWidth)]; set => this[nameof(MainWindowWidth)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string NPSAnonUId { get => (string)this[nameof(NPSAnonUId)]; set => this[nameof(NPSAnonUId)] = value; }
        [UserScopedSetting] public int NPSCancelCount { get => (int)this[nameof(NPSCancelCount)]; set => this[nameof(NPSCancelCount)] = value; }
        [UserScopedSetting] public DateTime NPSNextRetrySubmitAttempt { get => (DateTime)this[nameof(NPSNextRetrySubmitAttempt)]; set => this[nameof(NPSNextRetrySubmitAttempt)] = value; }
        [UserScopedSetting] public bool NPSOptOut { get => (bool)this[nameof(NPSOptOut)]; set => this[nameof(NPSOptOut)] = value; }
        /// <summary>
        /// OpenTabsSelected is a single string kept apart from the OpenTabs collection and is not
        /// checked against it. After OpenTabs changes, it can name an entry that is no longer
        /// listed.
        /// </summary>
        [UserScopedSetting] public StringCollection OpenTabs { get => (StringCollection)this[nameof(OpenTabs)]; set => this[nameof(OpenTabs)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string OpenTabsSelected { get => (string)this[nameof(OpenTabsSelected)]; set => this[nameof(OpenTabsSelected)] = value; }
        [UserScopedSetting] public bool OfferToCreateBookmarks { get => (bool)this[nameof(OfferToCreateBookmarks)]; set => this[nameof(OfferToCreateBookmarks)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string PortableDataFolder { get => (string)this[nameof(PortableDataFolder)]; set => this[nameof(PortableDataFolder)] = value; }
        /// <summary>
        /// This class sets no limit on how many messages the collection holds. Any trimming has to
        /// happen where entries are added.
        /// </summary>
        [UserScopedSetting] public StringCollection PreviousCommitMessages { get => (StringCollection)this[nameof(PreviousCommitMessages)]; set => this[nameof(PreviousCommitMessages)] = value; }
        [UserScopedSetting] public bool ProxyBasicAuth { get => (bool)this[nameof(ProxyBasicAuth)]; set => this[nameof(ProxyBasicAuth)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ProxyBasicAuthUserName { get => (string)this[nameof(ProxyBasicAuthUserName)]; set => this[nameof(ProxyBasicAuthUserName)] = value; }
        /// <summary>
        /// Enum defaults are written as member names. The text has to match a ProxyMode member for
        /// the conversion to work, so renaming that member breaks this default.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("OperatingSystem")] public ProxyMode ProxyServerMode { get => (ProxyMode)this[nameof(ProxyServerMode)]; set => this[nameof(ProxyServerMode)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string ProxyServer { get => (string)this[nameof(ProxyServer)]; set => this[nameof(ProxyServer)] = value; }
        /// <summary>
        /// ProxyPort defaults to 0 and, like ProxyServer, is stored as given, with no range check
        /// on the int.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("0")] public int ProxyPort { get => (int)this[nameof(ProxyPort)]; set => this[nameof(ProxyPort)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool PushOnCommit { get => (bool)this[nameof(PushOnCommit)]; set => this[nameof(PushOnCommit)] = value; }
        [UserScopedSetting] public bool RunMultipleInstances { get => (bool)this[nameof(RunMultipleInstances)]; set => this[nameof(RunMultipleInstances)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool ShowCommitColumnGuide { get => (bool)this[nameof(ShowCommitColumnGuide)]; set => this[nameof(ShowCommitColumnGuide)] = value; }
        [UserScopedSetting] public bool ShowWelcome { get => (bool)this[nameof(ShowWelcome)]; set => this[nameof(ShowWelcome)] = value; }
        [UserScopedSetting, DefaultSettingValue("True")] public bool SpellCheckCommits { get => (bool)this[nameof(SpellCheckCommits)]; set => this[nameof(SpellCheckCommits)] = value; }
        /// <summary>
        /// The same rule applies to SSHClientType: its default text has to match one of the
        /// SSHClient member names exactly.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("PuTTY")] public SSHClient SSHClientType { get => (SSHClient)this[nameof(SSHClientType)]; set => this[nameof(SSHClientType)] = value; }
        /// <summary>
        /// The suppress flags are independent booleans. Those that declare False start cleared, and
        /// the ones with no declared default take whatever the provider gives for a missing value.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("False")] public bool SuppressAddOnCommitWarning { get => (bool)this[nameof(SuppressAddOnCommitWarning)]; set => this[nameof(SuppressAddOnCommitWarning)] = value; }
        [UserScopedSetting] public bool SuppressPromptsMercurialLessThanThreeSevenThree { get => (bool)this[nameof(SuppressPromptsMercurialLessThanThreeSevenThree)]; set => this[nameof(SuppressPromptsMercurialLessThanThreeSevenThree)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SuppressWarningOnAmendCommit { get => (bool)this[nameof(SuppressWarningOnAmendCommit)]; set => this[nameof(SuppressWarningOnAmendCommit)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SuppressWarningOnEmptyCommit { get => (bool)this[nameof(SuppressWarningOnEmptyCommit)]; set => this[nameof(SuppressWarningOnEmptyCommit)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool SuppressWarningOnPushGitSvn { get => (bool)this[nameof(SuppressWarningOnPushGitSvn)]; set => this[nameof(SuppressWarningOnPushGitSvn)] = value; }
        [UserScopedSetting] public bool SuppressWarningsOnHgAttic { get => (bool)this[nameof(SuppressWarningsOnHgAttic)]; set => this[nameof(SuppressWarningsOnHgAttic)] = value; }
        [UserScopedSetting, DefaultSettingValue("Light")] public string Theme { get => (string)this[nameof(Theme)]; set => this[nameof(Theme)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string UpdateSquirrelOverrideInstallationFolder { get => (string)this[nameof(UpdateSquirrelOverrideInstallationFolder)]; set => this[nameof(UpdateSquirrelOverrideInstallationFolder)] = value; }
        /// <summary>
        /// UpdateURL defaults to a relative path rather than a full address.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("update/windows/ga")] public string UpdateURL { get => (string)this[nameof(UpdateURL)]; set => this[nameof(UpdateURL)] = value; }
        [UserScopedSetting, DefaultSettingValue("False")] public bool UseFixedWidthCommitFont { get => (bool)this[nameof(UseFixedWidthCommitFont)]; set => this[nameof(UseFixedWidthCommitFont)] = value; }
        [UserScopedSetting] public bool WindowsCredentialsManagerSecretMigrationDone { get => (bool)this[nameof(WindowsCredentialsManagerSecretMigrationDone)]; set => this[nameof(WindowsCredentialsManagerSecretMigrationDone)] = value; }
        /// <summary>
        /// The diff and merge command, arguments and tool paths are kept as separate strings with
        /// empty defaults. Nothing here ties them to the DiffTool or MergeTool choice, so they can
        /// be set even when that choice does not use them.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string DiffCustomCmd { get => (string)this[nameof(DiffCustomCmd)]; set => this[nameof(DiffCustomCmd)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DiffToolArgs { get => (string)this[nameof(DiffToolArgs)]; set => this[nameof(DiffToolArgs)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string DiffToolPath { get => (string)this[nameof(DiffToolPath)]; set => this[nameof(DiffToolPath)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MergeCustomArgs { get => (string)this[nameof(MergeCustomArgs)]; set => this[nameof(MergeCustomArgs)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MergeCustomCmd { get => (string)this[nameof(MergeCustomCmd)]; set => this[nameof(MergeCustomCmd)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MergeToolArgs { get => (string)this[nameof(MergeToolArgs)]; set => this[nameof(MergeToolArgs)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string MergeToolPath { get => (string)this[nameof(MergeToolPath)]; set => this[nameof(MergeToolPath)] = value; }
        /// <summary>
        /// UserPickedApps declares no default, so the existing summary's rule holds: it reads as
        /// null until a collection is assigned, which callers must handle before adding to it.
        /// </summary>
        [UserScopedSetting] public StringCollection UserPickedApps { get => (StringCollection)this[nameof(UserPickedApps)]; set => this[nameof(UserPickedApps)] = value; }
        [UserScopedSetting] public DateTime AasLastSubmitted { get => (DateTime)this[nameof(AasLastSubmitted)]; set => this[nameof(AasLastSubmitted)] = value; }
        [UserScopedSetting, DefaultSettingValue("https://analytics-service.example/")] public string AasBaseUrl { get => (string)this[nameof(AasBaseUrl)]; set => this[nameof(AasBaseUrl)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string AasEnvTypeName { get => (string)this[nameof(AasEnvTypeName)]; set => this[nameof(AasEnvTypeName)] = value; }
        /// <summary>
        /// The interval settings declare no default and no range. A zero or negative value is
        /// stored as given, so any code that loops or waits on them has to handle such values
        /// itself.
        /// </summary>
        [UserScopedSetting] public int AasLoopIntervalSeconds { get => (int)this[nameof(AasLoopIntervalSeconds)]; set => this[nameof(AasLoopIntervalSeconds)] = value; }
        [UserScopedSetting] public int AasSubmissionIntervalSeconds { get => (int)this[nameof(AasSubmissionIntervalSeconds)]; set => this[nameof(AasSubmissionIntervalSeconds)] = value; }
        [UserScopedSetting, DefaultSettingValue("")] public string AnalyticsGatewayAnalyticsServerUrl { get => (string)this[nameof(AnalyticsGatewayAnalyticsServerUrl)]; set => this[nameof(AnalyticsGatewayAnalyticsServerUrl)] = value; }
        [UserScopedSetting] public int AnalyticsHeartBeatIntervalMinutes { get => (int)this[nameof(AnalyticsHeartBeatIntervalMinutes)]; set => this[nameof(AnalyticsHeartBeatIntervalMinutes)] = value; }
        [UserScopedSetting] public int AnalyticsSubmissionIntervalMinutes { get => (int)this[nameof(AnalyticsSubmissionIntervalMinutes)]; set => this[nameof(AnalyticsSubmissionIntervalMinutes)] = value; }
        /// <summary>
        /// The two view-mode settings are plain ints with no declared default and no link to each
        /// other. Changing one view's mode does not touch the other.
        /// </summary>
        [UserScopedSetting] public int FileStatusStagingViewMode { get => (int)this[nameof(FileStatusStagingViewMode)]; set => this[nameof(FileStatusStagingViewMode)] = value; }
        [UserScopedSetting] public int FileStatusViewMode { get => (int)this[nameof(FileStatusViewMode)]; set => this[nameof(FileStatusViewMode)] = value; }
        /// <summary>
        /// This setting has an empty default, like the other file and folder strings here, so code
        /// that uses it has to tell an empty value from a real path before opening anything.
        /// </summary>
        [UserScopedSetting, DefaultSettingValue("")] public string OptionalEMaulLogFile { get => (string)this[nameof(OptionalEMaulLogFile)]; set => this[nameof(OptionalEMaulLogFile)] = value; }
    }
}
