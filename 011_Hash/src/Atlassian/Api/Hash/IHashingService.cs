/*
 * Contract for hashing plain strings, with a separate method for email addresses.
 */
namespace Atlassian.Api.Hash
{
    public interface IHashingService
    {
        string Hash(string source);
        string HashEmail(string email);
    }
}
