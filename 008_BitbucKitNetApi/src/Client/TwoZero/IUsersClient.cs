/*
 * Declares an asynchronous lookup of the UserProfile for a user named by the caller.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;

namespace BitbucKit.Net.Api.Client.TwoZero
{
    public interface IUsersClient
    {
        Task<UserProfile> GetProfile(string user);
    }
}
