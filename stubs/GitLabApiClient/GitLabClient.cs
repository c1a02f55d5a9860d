// Stand-in for GitLabApiClient's GitLabClient: GitLab's REST api v4 over HttpClient, with the token in the header GitLab
// expects (PRIVATE-TOKEN for personal tokens, Bearer for 64-character OAuth tokens) and paged lists followed to the end.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using GitLabApiClient.Models.Oauth.Requests;
using GitLabApiClient.Models.Oauth.Responses;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace GitLabApiClient
{
    public sealed class GitLabClient
    {
        private readonly HttpClient _http;

        public GitLabClient(string hostUrl, string authenticationToken = "")
        {
            HostUrl = hostUrl.TrimEnd('/').EndsWith("/api/v4") ? hostUrl.TrimEnd('/') + "/" : hostUrl.TrimEnd('/') + "/api/v4/";
            _http = new HttpClient { BaseAddress = new Uri(HostUrl) };
            SetToken(authenticationToken);
            Users = new UsersClient(this);
            Groups = new GroupsClient(this);
            Projects = new ProjectsClient(this);
        }

        public string HostUrl { get; }

        public UsersClient Users { get; }

        public GroupsClient Groups { get; }

        public ProjectsClient Projects { get; }

        /// <summary>Trades a user name and password for an OAuth token (POST /oauth/token at the server's root) and uses it from then on.</summary>
        public async Task<AccessTokenResponse> LoginAsync(string username, string password, string scope = "api")
        {
            var root = new Uri(new Uri(HostUrl), "/oauth/token");
            var body = new AccessTokenRequest { GrantType = "password", Username = username, Password = password, Scope = scope };
            var response = await Send(new HttpRequestMessage(HttpMethod.Post, root) { Content = Json(body) });
            var token = JsonConvert.DeserializeObject<AccessTokenResponse>(response);
            SetToken(token.AccessToken);
            return token;
        }

        private void SetToken(string token)
        {
            _http.DefaultRequestHeaders.Remove("PRIVATE-TOKEN");
            _http.DefaultRequestHeaders.Authorization = null;
            if (string.IsNullOrEmpty(token))
                return;
            if (token.Length >= 20 && token.Length < 64)
                _http.DefaultRequestHeaders.Add("PRIVATE-TOKEN", token);
            else if (token.Length == 64)
                _http.DefaultRequestHeaders.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
            else
                throw new ArgumentException("Token must be a personal access token (20 to 63 characters) or an OAuth token (64 characters).", nameof(token));
        }

        internal static StringContent Json(object body) => new StringContent(JsonConvert.SerializeObject(body), Encoding.UTF8, "application/json");

        internal async Task<T> Get<T>(string path) => JsonConvert.DeserializeObject<T>(await Send(new HttpRequestMessage(HttpMethod.Get, path)));

        internal async Task<T> Post<T>(string path, object body) => JsonConvert.DeserializeObject<T>(await Send(new HttpRequestMessage(HttpMethod.Post, path) { Content = Json(body) }));

        /// <summary>Every page of a list: per_page=100 from page 1, on while X-Next-Page names one and X-Total-Pages is not passed.</summary>
        internal async Task<IList<T>> GetAll<T>(string path, string query)
        {
            var all = new List<T>();
            var page = 1;
            while (page > 0)
            {
                var request = new HttpRequestMessage(HttpMethod.Get, $"{path}?{query}{(query.Length > 0 ? "&" : "")}per_page=100&page={page}");
                using var response = await _http.SendAsync(request);
                all.AddRange(JsonConvert.DeserializeObject<List<T>>(await Read(response)));
                var total = int.TryParse(Header(response, "X-Total-Pages"), out var t) ? t : page;
                page = int.TryParse(Header(response, "X-Next-Page"), out var next) && next <= total ? next : 0;
            }
            return all;
        }

        private static string Header(HttpResponseMessage response, string name) =>
            response.Headers.TryGetValues(name, out var values) ? string.Join("", values) : null;

        private async Task<string> Send(HttpRequestMessage request)
        {
            using var response = await _http.SendAsync(request);
            return await Read(response);
        }

        private static async Task<string> Read(HttpResponseMessage response)
        {
            var text = await response.Content.ReadAsStringAsync();
            if (response.IsSuccessStatusCode)
                return text;
            throw new GitLabException(response.StatusCode, ErrorMessage(text) ?? response.ReasonPhrase);
        }

        /// <summary>GitLab's error bodies: {"message": text or {field: [texts]}} or OAuth's {"error", "error_description"}.</summary>
        private static string ErrorMessage(string text)
        {
            try
            {
                var body = JObject.Parse(text);
                var message = body["message"] ?? body["error_description"] ?? body["error"];
                return message is JObject fields ? string.Join(", ", fields.Properties().Select(p => p.Name + " " + string.Join(", ", p.Value))) : message?.ToString();
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }

    public sealed class GitLabException : Exception
    {
        public GitLabException(HttpStatusCode httpStatusCode, string message) : base(message)
        {
            HttpStatusCode = httpStatusCode;
        }

        public HttpStatusCode HttpStatusCode { get; }
    }
}
