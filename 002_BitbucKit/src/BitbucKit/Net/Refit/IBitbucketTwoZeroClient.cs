/*
 * Exposes the three Refit endpoint proxies that BitbucketTwoZeroClient shares over one HttpClient.
 */
using BitbucKit.Net.Refit.Client.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit
{
    public interface IBitbucketTwoZeroClient
    {
        IRepositoriesApi RepositoriesClient { get; }

        IUserApi UserClient { get; }

        IUsersApi UsersClient { get; }
    }
}
