/*
 * Declares the Refit contract for looking up a user profile by the {user} route value, either
 * deserialized or as raw JSON.
 */
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;
using Refit;

namespace BitbucKit.Net.Refit.Client.TwoZero
{
    public interface IUsersApi
    {
        [Get("/users/{user}")]
        Task<UserProfile> Get([Header("UserAgent")] string userAgent, [AliasAs("user")] string user);
        [Get("/users/{user}")]
        Task<string> GetJson([Header("UserAgent")] string userAgent, [AliasAs("user")] string user);
    }
}
