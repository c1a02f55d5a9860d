// Stand-in for Microsoft.VisualStudio.Services.Client: basic credentials, the connection to an organisation and the
// REST client base (JSON over HttpClient, camel-case names, errors thrown with the server's message), and the profile client.
using System;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text;
using System.Threading.Tasks;
using Microsoft.VisualStudio.Services.Common;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;

namespace Microsoft.VisualStudio.Services.Common
{
    public class VssCredentials
    {
        internal virtual AuthenticationHeaderValue Header => null;
    }

    /// <summary>A user name and password (or personal access token) sent as Basic authorization; none without them.</summary>
    public sealed class VssBasicCredential : VssCredentials
    {
        private readonly string _userName;
        private readonly string _password;

        public VssBasicCredential()
        {
        }

        public VssBasicCredential(string userName, string password)
        {
            _userName = userName;
            _password = password;
        }

        internal override AuthenticationHeaderValue Header => _password == null ? null
            : new AuthenticationHeaderValue("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes((_userName ?? "") + ":" + _password)));
    }
}

namespace Microsoft.VisualStudio.Services.WebApi
{
    public sealed class VssConnection
    {
        public VssConnection(Uri baseUrl, VssCredentials credentials)
        {
            Uri = baseUrl;
            Credentials = credentials;
        }

        public Uri Uri { get; }

        public VssCredentials Credentials { get; }

        /// <summary>
        /// Each call builds a new client here. The real VssConnection keeps one client per type and
        /// gives that same instance back on later calls.
        /// </summary>
        public T GetClient<T>() where T : VssHttpClientBase => (T)Activator.CreateInstance(typeof(T), Uri, Credentials);
    }

    public abstract class VssHttpClientBase
    {
        private static readonly JsonSerializerSettings Settings = new JsonSerializerSettings
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            NullValueHandling = NullValueHandling.Ignore
        };

        private readonly HttpClient _http;

        protected VssHttpClientBase(Uri baseUrl, VssCredentials credentials)
        {
            var root = baseUrl.AbsoluteUri.EndsWith("/") ? baseUrl : new Uri(baseUrl.AbsoluteUri + "/");
            _http = new HttpClient { BaseAddress = root };
            _http.DefaultRequestHeaders.Authorization = credentials?.Header;
        }

        /// <summary>Sends path (relative to the organisation) with api-version 7.1 and reads the JSON answer; a failure throws with the server's message.</summary>
        protected async Task<T> SendAsync<T>(HttpMethod method, string path, object body = null)
        {
            var request = new HttpRequestMessage(method, path + (path.Contains('?') ? "&" : "?") + "api-version=7.1");
            if (body != null)
                request.Content = new StringContent(JsonConvert.SerializeObject(body, Settings), Encoding.UTF8, "application/json");
            using var response = await _http.SendAsync(request);
            var text = await response.Content.ReadAsStringAsync();
            if (!response.IsSuccessStatusCode)
            {
                string message = null;
                try { message = (string)JObject.Parse(text)["message"]; } catch (JsonException) { }
                // A failure comes out here as HttpRequestException with the status code. The real
                // client throws VssServiceException types instead.
                throw new HttpRequestException(message ?? $"{(int)response.StatusCode} ({response.ReasonPhrase})", null, response.StatusCode);
            }
            return JsonConvert.DeserializeObject<T>(text, Settings);
        }

        /// <summary>The list envelope {count, value}.</summary>
        protected sealed class Envelope<T>
        {
            public T Value { get; set; }
        }
    }
}

namespace Microsoft.VisualStudio.Services.Profile
{
    public enum AttributesScope
    {
        Core = 1,
        Application = 2
    }

    public sealed class ProfileQueryContext
    {
        public ProfileQueryContext(AttributesScope scope)
        {
            Scope = scope;
        }

        public AttributesScope Scope { get; }
    }

    public sealed class Profile
    {
        public Guid Id { get; set; }
        public string DisplayName { get; set; }
        public string EmailAddress { get; set; }
    }
}

namespace Microsoft.VisualStudio.Services.Profile.Client
{
    using Microsoft.VisualStudio.Services.WebApi;

    public sealed class ProfileHttpClient : VssHttpClientBase
    {
        public ProfileHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials)
        {
        }

        /// <summary>GET _apis/profile/profiles/me, the user the credentials belong to.</summary>
        public Task<Profile> GetProfileAsync(ProfileQueryContext context) =>
            SendAsync<Profile>(HttpMethod.Get, "_apis/profile/profiles/me" + (context.Scope == AttributesScope.Core ? "?details=true" : ""));
    }
}
