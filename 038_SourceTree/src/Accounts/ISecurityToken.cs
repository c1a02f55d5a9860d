/*
 * Carries one secret string returned by authentication interactions.
 */
namespace SourceTree.Accounts
{
    public interface ISecurityToken
    {
        string Secret { get; }
    }
}
