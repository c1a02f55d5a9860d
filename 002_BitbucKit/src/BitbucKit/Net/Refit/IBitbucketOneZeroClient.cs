using BitbucKit.Net.Refit.Client.OneZero;

namespace BitbucKit.Net.Refit
{
    /// <summary>
    /// Gives access to the v1.0 user and users APIs through one configured client.
    /// </summary>
    public interface IBitbucketOneZeroClient
    {
        /// <summary>
        /// Get the User api for v1.0 of the api
        /// </summary>
        IUserApi UserClient { get; }
        /// <summary>
        /// Get the Users api for v1.0 of the api
        /// </summary>
        IUsersApi UsersClient { get; }
    }
}
