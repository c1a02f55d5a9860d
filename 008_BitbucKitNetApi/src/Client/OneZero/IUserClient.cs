/*
 * Legacy calls for the current user: the repositories they follow and their privileges.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.OneZero;

namespace BitbucKit.Net.Api.Client.OneZero
{
    public interface IUserClient
    {
        Task<IEnumerable<LegacyRepository>> GetFollows();

        Task<LegacyUserPrivileges> GetPrivileges();
    }
}
