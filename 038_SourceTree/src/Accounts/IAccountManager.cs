/*
 * Declares the account registry contract: the hosted account list, lookups by id, type, host or
 * host instance, default accounts, adding, replacing and removing accounts, edit and add prompts,
 * and an event for changes to the accounts.
 */
namespace SourceTree.Accounts
{
    using System;
    using System.Collections.Generic;
    using Api.Host;
    using Atlassian.Utilities.Attributes;
    using Model;

    [ExperimentalApi]
    public interface IAccountManager
    {
        event EventHandler OnAccountsUpdated;

        List<IAccount> HostedAccounts { get; }

        T GetAccount<T>(string accountId) where T : IAccount;

        IEnumerable<T> GetAccounts<T>() where T : IAccount;

        /// <summary>
        /// Results come back through the two out parameters rather than a return value, so every
        /// caller must supply both variables.
        /// </summary>
        void GetDefaultUserInformation(out string fullname, out string email);

        bool AddHostedAccount(IAccount account);

        void PromptAddAccount();

        void PromptEditAccount(IAccount account);

        bool HasAccountForHost(IHost host);

        bool HasAccountForHost<T>() where T : IHost;

        bool HasAccountOfType<T>() where T : IAccount;

        IEnumerable<IAccount> GetAccountsForHost(IHost host);

        IAccount GetAccountForHost(IHost host);

        bool HasAccountForHostInstance(IHostInstance hostInstance);

        IAccount GetDefaultAccount<T>()
        where T : IAccount;

        IAccount GetDefaultIdentityAccount();

        bool RemoveHostedAccount(IAccount selectedAccount);

        bool ReplaceHostedAccount(IAccount oldAccount, IAccount newAccount);
    }
}
