// Stand-in for GitLabApiClient's request and response models: the fields of GitLab's v4 JSON the GitLab hosts read and send.
using System.Runtime.Serialization;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace GitLabApiClient.Models.Oauth.Requests
{
    public sealed class AccessTokenRequest
    {
        [JsonProperty("grant_type")] public string GrantType { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("password")] public string Password { get; set; }
        [JsonProperty("scope")] public string Scope { get; set; }
    }
}

namespace GitLabApiClient.Models.Oauth.Responses
{
    public sealed class AccessTokenResponse
    {
        [JsonProperty("access_token")] public string AccessToken { get; set; }
    }
}

namespace GitLabApiClient.Models.Users.Responses
{
    public sealed class Session
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("username")] public string Username { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("email")] public string Email { get; set; }
        [JsonProperty("avatar_url")] public string AvatarUrl { get; set; }
    }
}

namespace GitLabApiClient.Models.Groups.Requests
{
    public sealed class GroupsQueryOptions
    {
        public bool Owned { get; set; }
    }

    public sealed class ProjectsGroupQueryOptions
    {
        public string Search { get; set; }
        public bool IncludeSubgroups { get; set; }
    }
}

namespace GitLabApiClient.Models.Groups.Responses
{
    public sealed class Group
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("full_name")] public string FullName { get; set; }
        [JsonProperty("web_url")] public string WebUrl { get; set; }
        [JsonProperty("avatar_url")] public string AvatarUrl { get; set; }
    }
}

namespace GitLabApiClient.Models.Projects.Requests
{
    [JsonConverter(typeof(StringEnumConverter))]
    public enum ProjectVisibilityLevel
    {
        [EnumMember(Value = "private")] Private,
        [EnumMember(Value = "internal")] Internal,
        [EnumMember(Value = "public")] Public
    }

    public sealed class ProjectQueryOptions
    {
        public bool Owned { get; set; }
        public string Filter { get; set; }
    }

    public sealed class CreateProjectRequest
    {
        private CreateProjectRequest(string name) => Name = name;

        /// <summary>A project named name, its path made by GitLab from the name.</summary>
        public static CreateProjectRequest FromName(string name) => new CreateProjectRequest(name);

        [JsonProperty("name")] public string Name { get; }
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)] public string Description { get; set; }
        [JsonProperty("namespace_id", NullValueHandling = NullValueHandling.Ignore)] public int? NamespaceId { get; set; }
        [JsonProperty("visibility", NullValueHandling = NullValueHandling.Ignore)] public ProjectVisibilityLevel? Visibility { get; set; }
    }
}

namespace GitLabApiClient.Models.Projects.Responses
{
    using GitLabApiClient.Models.Projects.Requests;

    public sealed class Project
    {
        [JsonProperty("id")] public int Id { get; set; }
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("path")] public string Path { get; set; }
        [JsonProperty("description")] public string Description { get; set; }
        [JsonProperty("web_url")] public string WebUrl { get; set; }
        [JsonProperty("http_url_to_repo")] public string HttpUrlToRepo { get; set; }
        [JsonProperty("ssh_url_to_repo")] public string SshUrlToRepo { get; set; }
        [JsonProperty("avatar_url")] public string AvatarUrl { get; set; }
        [JsonProperty("visibility")] public ProjectVisibilityLevel Visibility { get; set; }
        [JsonProperty("owner")] public Owner Owner { get; set; }
        [JsonProperty("namespace")] public Namespace Namespace { get; set; }
    }

    public sealed class Owner
    {
        [JsonProperty("name")] public string Name { get; set; }
    }

    public sealed class Namespace
    {
        [JsonProperty("name")] public string Name { get; set; }
        [JsonProperty("kind")] public string Kind { get; set; }
        [JsonProperty("full_path")] public string FullPath { get; set; }
    }
}
