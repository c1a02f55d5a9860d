/*
 * Declares one asynchronous profile lookup that, unlike IUsersClient, takes no user argument.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;

namespace BitbucKit.Net.Api.Client.TwoZero
{
    public interface IUserClient
    {
        Task<UserProfile> GetProfile();
    }

}
