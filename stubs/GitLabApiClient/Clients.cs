// Stand-in for GitLabApiClient's users, groups and projects clients: the v4 routes the GitLab hosts call.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using GitLabApiClient.Models.Groups.Requests;
using GitLabApiClient.Models.Groups.Responses;
using GitLabApiClient.Models.Projects.Requests;
using GitLabApiClient.Models.Projects.Responses;
using GitLabApiClient.Models.Users.Responses;

namespace GitLabApiClient
{
    public sealed class UsersClient
    {
        private readonly GitLabClient _client;

        internal UsersClient(GitLabClient client) => _client = client;

        /// <summary>GET /user, the user the token belongs to.</summary>
        public Task<Session> GetCurrentSessionAsync() => _client.Get<Session>("user");
    }

    public sealed class GroupsClient
    {
        private readonly GitLabClient _client;

        internal GroupsClient(GitLabClient client) => _client = client;

        /// <summary>GET /groups, every page.</summary>
        public Task<IList<Group>> GetAsync(Action<GroupsQueryOptions> options = null)
        {
            var o = new GroupsQueryOptions();
            options?.Invoke(o);
            return _client.GetAll<Group>("groups", Query.Of(("owned", o.Owned ? "true" : null)));
        }

        /// <summary>GET /groups/:id/projects, every page.</summary>
        public Task<IList<Project>> GetProjectsAsync(string groupId, Action<ProjectsGroupQueryOptions> options = null)
        {
            var o = new ProjectsGroupQueryOptions();
            options?.Invoke(o);
            return _client.GetAll<Project>($"groups/{Uri.EscapeDataString(groupId)}/projects",
                Query.Of(("search", o.Search), ("include_subgroups", o.IncludeSubgroups ? "true" : null)));
        }
    }

    public sealed class ProjectsClient
    {
        private readonly GitLabClient _client;

        internal ProjectsClient(GitLabClient client) => _client = client;

        /// <summary>GET /projects, every page.</summary>
        public Task<IList<Project>> GetAsync(Action<ProjectQueryOptions> options = null)
        {
            var o = new ProjectQueryOptions();
            options?.Invoke(o);
            return _client.GetAll<Project>("projects", Query.Of(("owned", o.Owned ? "true" : null), ("search", o.Filter)));
        }

        /// <summary>POST /projects.</summary>
        public Task<Project> CreateAsync(CreateProjectRequest request) => _client.Post<Project>("projects", request);
    }

    internal static class Query
    {
        public static string Of(params (string Name, string Value)[] pairs) =>
            string.Join("&", Array.FindAll(pairs, p => !string.IsNullOrEmpty(p.Value)).Select(p => p.Name + "=" + Uri.EscapeDataString(p.Value)));
    }
}
