/*
 * Handles proxy credentials, marking old ones invalid, prompting, reading a saved username and
 * SecureString password, and building a custom IWebProxy; also reports user-agent, version and
 * name strings and fetches a file as bytes given an authentication header value.
 */
using System;
using System.Net;
using System.Security;
using System.Threading.Tasks;
using SourceTree.Api.Utils;

namespace SourceTree.Web
{
    [ExperimentalApi()]
    public interface IWebManager
    {
        void MarkProxyCredentialsInvalid(NetworkCredential oldcred);

        NetworkCredential GetProxyCredentials(bool p);

        void PromptForProxyCredentials();

        void GetSavedProxyAuthentication(out string username, out SecureString password);

        IWebProxy GetCustomProxy();

        string HostUserAgent { get; }

        string ApplicationUserAgent { get; }

        string ApplicationVersion { get; }

        string ApplicationName { get; }

        Task<byte[]> GetFileAsync(Uri requestUri, string authenticationHeaderValue);
    }
}
