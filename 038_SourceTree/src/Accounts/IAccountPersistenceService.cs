/*
 * Declares loading and saving of accounts, with a separate flag saying whether each direction is
 * enabled.
 */
namespace SourceTree.Accounts
{
    using System.Collections.Generic;
    using Model;

    public interface IAccountPersistenceService
    {
        bool LoadAccountsIsEnabled { get; }

        bool SaveAccountsIsEnabled { get; }

        IEnumerable<IAccount> LoadAccounts();

        void SaveAccounts(IEnumerable<IAccount> accounts);
    }
}
