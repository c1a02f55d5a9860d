/*
 * Fetches a named user's privileges as an untyped string-keyed dictionary.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace BitbucKit.Net.Api.Client.OneZero
{
    public interface IUsersClient
    {
        Task<Dictionary<string, object>> GetPrivileges(string user);
    }
}
