namespace Atlassian.Api.Hash
{
    /// <summary>Interface to a salt service used for hashing emails</summary>
    public interface ISaltService
    {
        /// <summary>Fetches the salt to be used for hashing emails.</summary>
        /// <returns>Current salt to be used.</returns>
        string GetCurrentSalt();
    }
}
