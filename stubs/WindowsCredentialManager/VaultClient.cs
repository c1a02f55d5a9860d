// Stand-in for the program's client of the Windows credential vault (not available here): works on
// the file that WindowsCredentialSecretManager keeps in place of the vault.
using SourceTree.Security;

namespace SourceTree.Accounts.Windows
{
    public static class VaultClient
    {
        /// <summary>
        /// Deletes every stored credential whose target starts with the prefix (a category such as "sourcetree").
        /// </summary>
        public static void PurgeCredentials(string targetPrefix)
        {
            var store = new WindowsCredentialSecretManager();
            foreach (var entry in store.ReadAllEntriesByCategory(targetPrefix))
            {
                store.DeleteSecretByCategory(null, entry.Item1);
            }
        }
    }
}
