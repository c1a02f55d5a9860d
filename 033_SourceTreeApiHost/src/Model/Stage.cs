/*
 * Four listing stages, numbered 0 to 3 in declared order.
 */
namespace SourceTree.Api.Host.Model
{
    public enum Stage
    {
        OwnedRepos = 0,
        FollowedRepos,
        ListingOrgs,
        ListingOrgRepos,
    }
}
