/*
 * Declares the asynchronous calls an identity host offers: checking whether an account can log in
 * and fetching the current user's details, each returned wrapped in a HostCallResult.
 */
namespace SourceTree.Api.Host.Identity
{
    using System.Threading.Tasks;
    using SourceTree.Model;

    public interface IIdentityHost : IHost
    {
        Task<HostCallResult<bool>> CheckLogin(IAccount account);
        Task<HostCallResult<bool>> CheckLogin(IAccount account, string secret);

        Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account);
        Task<HostCallResult<IUserCredentials>> GetCurrentUserDetails(IAccount account, string secret);
    }
}
