/*
 * Enumerations of the connection protocols and hosting service kinds for accounts.
 */
namespace SourceTree.Accounts
{
    public enum Protocol
    {
        HTTPS,
        SSH
    }

    public enum ServiceType
    {
        GitHub,
        Bitbucket,
        Stash = 3
    }
}
