using BitbucKit.Net.Api.Model.OneZero;
using Refit;
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BitbucKit.Net.Refit.Client.OneZero
{
    /// <summary>
    /// Bitbucket user api
    /// </summary>
    public interface IUserApi
    {
        /// <summary>
        /// Retrieve a user's list of followed repositories.
        /// </summary>
        /// <param name="userAgent"></param>
        /// <returns></returns>
        [Get("/user/follows")]
        Task<IEnumerable<LegacyRepository>> GetFollows([Header("UserAgent")]string userAgent);

        /// <summary>
        /// Retrieve a user's list of followed repositories (json).
        /// </summary>
        /// <param name="userAgent"></param>
        /// <returns></returns>
        [Get("/user/follows")]
        Task<string> GetFollowsJson([Header("UserAgent")]string userAgent);

        /// <summary>
        /// Retrieve the list of repositories that the authenticated user has privileges on.
        /// </summary>
        /// <returns></returns>
        [Get("/user/privileges")]
        Task<LegacyUserPrivileges> GetPrivileges([Header("UserAgent")]string userAgent);

        /// <summary>
        /// Retrieve the list of repositories that the authenticated user has privileges on (json).
        /// </summary>
        /// <returns></returns>
        [Get("/user/privileges")]
        Task<string> GetPrivilegesJson([Header("UserAgent")]string userAgent);
    }
}
