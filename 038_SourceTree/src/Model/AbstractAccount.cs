namespace SourceTree.Model
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel;
    using System.Linq;
    using Api.Host;
    using Logging;
    using Microsoft.Extensions.Logging;
    using SourceTree.Utils;

    /// <summary>
    /// Base for accounts: derives the display name and id from credentials and host instance, and
    /// raises change notifications through SetProperty.
    /// </summary>
    public abstract class AbstractAccount : Notifier, IAccount
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(AbstractAccount));

        private bool _authenticate;

        private bool _hasAuthIssue = false;

        private string _authIssueDetails;

        private Tuple<string, Func<bool>> _authIssueRemedialAction;

        private string _authIssueAdvice;

        // ReSharper disable once UnusedMember.Local This is essential for proper Json handling of the class
        protected AbstractAccount()
        {
        }

        public abstract object Clone();

        public bool Authenticate
        {
            get => _authenticate;
            set => SetProperty(ref _authenticate, value);
        }

        public IHostInstance HostInstance { get; set; }

        public IUserCredentials Credentials { get; set; }

        /// <summary>
        /// Falls back to the generic label when the username or host display name is missing, so
        /// the name is never null.
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Null checks on properties of this class
                if ((Credentials?.Username == null) || (HostInstance?.Host?.DisplayName == null))
                    return Localisation.Labels.AccountGenericName;

                // Hosting services that only have a single user don't get named with that user.
                // See: SourceTree.Api.Host.HostService.GetAccountPat
                return "Personal Access Token".Equals(Credentials.Username)
                           ? HostInstance.Host.DisplayName
                           : $"{HostInstance.Host.DisplayName}: {Credentials.Username}";
            }
        }

        public virtual string Id
        {
            get
            {
                // Null checks on properties of this class
                if ((Credentials?.Username == null) || (HostInstance?.Domain == null))
                    return Localisation.Labels.AccountGenericId;

                // Hosting services that only have a single user don't get named with that user.
                // See: SourceTree.Api.Host.HostService.GetAccountPat
                return "Personal Access Token".Equals(Credentials.Username)
                           ? HostInstance.Domain
                           : $"{Credentials.Username}@{HostInstance.Domain}";
            }
        }

        public abstract bool IsDefaultForType { get; set; }

        public abstract string TypeLabel { get; }

        public abstract bool IsMutable { get; }

        public abstract bool IsDeletable { get; }

        /// <summary>
        /// Any non-account or null sorts before this one; otherwise accounts are ordered by display
        /// name.
        /// </summary>
        public int CompareTo(object obj)
        {
            if (obj == null)
            {
                return -1;
            }

            var account = obj as IAccount;
            if (account == null)
            {
                return -1;
            }

            if (this.Equals(account))
            {
                return 0;
            }

            return this.DisplayName.CompareTo(account.DisplayName);
        }

        // note: key = category || host instance domain, value = password = username or /oauth/username
        public IEnumerable<Tuple<string, string>> GetSecretKeys()
        {
            if (Credentials == null)
            {
                Logger.LogDebug("Account Credentials are null,  returning null");
                return null;
            }

            var secretKeys = new List<Tuple<string, string>>();

            // Example: id "Work:jo@host" yields the pair ("Work", "jo@host"). Only the first colon
            // splits, so the rest may hold more colons.
            if (Id.Contains(":"))
            {
                // there is a category. we also need to delete it with no category, otherwise we cannot clean it when the category changes
                string keyCategory = Id.Substring(0, Id.IndexOf(":"));

                string noCategoryId = Id.Substring(Id.IndexOf(":") + 1);
                secretKeys.Add(new Tuple<string, string>(keyCategory, noCategoryId));
            }

            // HostInstance is read without a null check, so it must be set whenever Credentials
            // is.
            var secondaryKeys = HostInstance.SecretKeysWithCategories(Credentials.Username);
            if (secondaryKeys.Any()) {
                secretKeys.AddRange(secondaryKeys);
            }

            return secretKeys;
        }

        public bool HasAuthIssue
        {
            get => _hasAuthIssue;
            set => SetProperty(ref _hasAuthIssue, value);
        }

        public string AuthIssueDetails
        {
            get => _authIssueDetails;
            set => SetProperty(ref _authIssueDetails, value);
        }

        public Tuple<string, Func<bool>> AuthIssueRemedialAction
        {
            get => _authIssueRemedialAction;
            set => SetProperty(ref _authIssueRemedialAction, value);
        }

        public string AuthIssueAdvice
        {
            get => _authIssueAdvice;
            set => SetProperty(ref _authIssueAdvice, value);
        }
    }
}
