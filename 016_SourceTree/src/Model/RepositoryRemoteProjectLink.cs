namespace SourceTree.Model
{
    /// <summary>
    /// Ties a repository's remote to the hosted project it was cloned from; Identifier is
    /// "owner/slug" (or "project/slug").
    /// </summary>
    public class RepositoryRemoteProjectLink
    {
        public RemoteProjectLinkType Type { get; set; }

        public string BaseUrl { get; set; }

        public string AccountId { get; set; }

        public string Identifier { get; set; }

        public string RemoteName { get; set; }

        public string Username { get; set; }

        public string CloneUrl { get; set; }

        public string ProjectUrl { get; set; }

        public string AvatarUrl { get; set; }
    }
}
