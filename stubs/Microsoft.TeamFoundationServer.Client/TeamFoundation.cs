// Stand-in for Microsoft.TeamFoundationServer.Client: the projects client and the Git repositories client of Azure DevOps.
using System;
using System.Collections.Generic;
using System.Net.Http;
using System.Threading.Tasks;
using Microsoft.TeamFoundation.Core.WebApi;
using Microsoft.VisualStudio.Services.Common;
using Microsoft.VisualStudio.Services.WebApi;

namespace Microsoft.TeamFoundation.Core.WebApi
{
    /// <summary>
    /// This keeps only Id, Name and Url, whereas the real reference also carries state, visibility,
    /// description and more.
    /// </summary>
    public class TeamProjectReference
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
    }

    public sealed class ProjectHttpClient : VssHttpClientBase
    {
        public ProjectHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials)
        {
        }

        /// <summary>GET _apis/projects, the organisation's projects the user can see.</summary>
        public async Task<IEnumerable<TeamProjectReference>> GetProjects() =>
            (await SendAsync<Envelope<List<TeamProjectReference>>>(HttpMethod.Get, "_apis/projects")).Value;
    }
}

namespace Microsoft.TeamFoundation.SourceControl.WebApi
{
    public class GitRepository
    {
        public Guid Id { get; set; }
        public string Name { get; set; }
        public string Url { get; set; }
        public string RemoteUrl { get; set; }
        public string SshUrl { get; set; }
        public string WebUrl { get; set; }
        [Newtonsoft.Json.JsonProperty("project")] public TeamProjectReference ProjectReference { get; set; }
    }

    public sealed class GitHttpClient : VssHttpClientBase
    {
        public GitHttpClient(Uri baseUrl, VssCredentials credentials) : base(baseUrl, credentials)
        {
        }

        /// <summary>GET _apis/git/repositories, the repositories of every project the user can see.</summary>
        public async Task<List<GitRepository>> GetRepositoriesAsync(bool? includeLinks = null) =>
            (await SendAsync<Envelope<List<GitRepository>>>(HttpMethod.Get, "_apis/git/repositories" + (includeLinks == null ? "" : "?includeLinks=" + includeLinks.Value.ToString().ToLowerInvariant()))).Value;

        /// <summary>POST {project}/_apis/git/repositories.</summary>
        public Task<GitRepository> CreateRepositoryAsync(GitRepository gitRepositoryToCreate, string project = null) =>
            SendAsync<GitRepository>(HttpMethod.Post, (project == null ? "" : Uri.EscapeDataString(project) + "/") + "_apis/git/repositories", gitRepositoryToCreate);
    }
}
