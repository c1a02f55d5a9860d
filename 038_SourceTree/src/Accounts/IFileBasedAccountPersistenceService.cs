/*
 * Extends account persistence with the path of the file it uses for storage.
 */
namespace SourceTree.Accounts
{
    using Atlassian.Utilities.Attributes;

    [ExperimentalApi]
    public interface IFileBasedAccountPersistenceService : IAccountPersistenceService
    {
        string StorageFilePath { get; }
    }
}
