using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BitbucKit.Net.Refit.Client.OneZero
{
    /// <summary>
    /// Bitbucket users api
    /// </summary>
    public interface IUsersApi
    {
        /// <summary>
        /// Retrieve the list of repositories that the specified user has privileges on.
        /// </summary>
        /// <param name="userAgent"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        [Get("/users/{user}/privileges")]
        Task<Dictionary<string, object>> GetPrivileges([Header("UserAgent")]string userAgent, [AliasAs("user")]string user);

        /// <summary>
        /// Retrieve the list of repositories that the specified user has privileges on. (json)
        /// </summary>
        /// <param name="userAgent"></param>
        /// <param name="user"></param>
        /// <returns></returns>
        [Get("/users/{user}/privileges")]
        Task<string> GetPrivilegesJson([Header("UserAgent")]string userAgent, [AliasAs("user")]string user);
    }
}
