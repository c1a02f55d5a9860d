/*
 * Groups the four Refit API interfaces so callers reach projects, users, repositories and
 * application properties through one object.
 */
namespace BitbucKitServer.Net.Refit
{
    using BitbucKitServer.Net.Api.Model.OneZero;
    using BitbucKitServer.Net.Refit.Client.OneZero;

    public interface IBitbucketOneZeroClient
    {
        IProjectsApi ProjectsClient { get; }
        IUsersApi UsersClient { get; }
        IReposApi ReposClient { get; }
        IApplicationPropertiesApi ApplicationPropertiesClient { get; }
    }
}
