namespace BitbucKit.Net.Api.Model.TwoZero
{
    using Newtonsoft.Json;
    using System;
    using System.Collections.Generic;

    public abstract class AbstractCommit
    {
        /// <summary>
        /// With NullValueHandling.Ignore, a null hash is left out of the output when serializing.
        /// When reading, a JSON null is skipped, so the value stays whatever the constructor set.
        /// </summary>
        [JsonProperty("hash", NullValueHandling = NullValueHandling.Ignore)]
        public string SHA { get; }

        /// <summary>
        /// The parameter is named hash rather than sha so that it lines up with the JSON key "hash"
        /// when the serializer binds constructor parameters by name.
        /// </summary>
        public AbstractCommit(string hash)
        {
            SHA = hash;
        }
    }

    public class BaseCommit : AbstractCommit
    {
        /// <summary>
        ///     Date the git commit was authored
        /// </summary>
        [JsonProperty("date", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime Date { get; }

        /// <summary>
        ///     Person that authored the commit
        /// </summary>
        [JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
        public Owner Author { get; }

        /// <summary>
        ///     Git commit message
        /// </summary>
        [JsonProperty("message", NullValueHandling = NullValueHandling.Ignore)]
        public string Message { get; }

        /// <summary>
        /// This type has no [JsonConstructor] attribute and no parameterless constructor. The
        /// serializer therefore falls back to this single public constructor and binds its
        /// parameters to JSON keys by name.
        /// </summary>
        public BaseCommit(
            DateTime date,
            Owner author,
            [JsonProperty("message")] string msg,
            string hash)
            : base(hash)
        {
            // Date is a non-nullable DateTime, so a missing "date" leaves it at DateTime.MinValue
            // rather than null.
            Date = date;
            Author = author;
            Message = msg;
        }
    }

    public class BitbucketFile
    {
        [JsonProperty("raw", NullValueHandling = NullValueHandling.Ignore)]
        public string Raw { get; }

        [JsonConstructor]
        public BitbucketFile(string raw)
        {
            Raw = raw;
        }
    }

    /// <summary>
    ///     <see href="https://developer.atlassian.com/cloud/bitbucket/rest/api-group-refs/#api-repositories-workspace-repo-slug-refs-get" />
    /// </summary>
    public class BitbucketRef : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        /// Protected, so outside code cannot call it, but the serializer is allowed to use it
        /// because it is marked [JsonConstructor]. The "target" value is read as a BaseCommit,
        /// because the serializer cannot create the abstract declared type.
        /// </summary>
        [JsonConstructor]
        protected BitbucketRef(
            string name,
            string type,
            BaseCommit target,
            Guid? uuid,
            Links links)
            : base(uuid, links)
        {
            Name = name;
            Type = type;
            Target = target;
        }

        /// <summary>
        ///     Gets the name
        /// </summary>
        /// <value>
        ///     Ref name
        /// </value>
        [JsonProperty("name", NullValueHandling = NullValueHandling.Ignore)]
        public string Name { get; }

        /// <summary>
        ///     Gets the type of branch
        /// </summary>
        /// <value>
        ///     branch | tag
        /// </value>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; }

        /// <summary>
        ///     Gets the target commit this ref
        /// </summary>
        /// <value>
        ///     Commit this ref represents
        /// </value>
        [JsonProperty("target", NullValueHandling = NullValueHandling.Ignore)]
        public AbstractCommit Target { get; }
    }

    public class CommentReply
    {
        /// <summary>
        ///     Gets the comment that was written
        /// </summary>
        /// <value>
        ///     The comment that was written
        /// </value>
        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        public CommentReplyParent Parent { get; }

        /// <summary>
        ///     Gets the inline content
        /// </summary>
        /// <value>
        ///     The inline content
        /// </value>
        [JsonProperty("inline", NullValueHandling = NullValueHandling.Ignore)]
        public CommentInline Inline { get; }

        /// <summary>
        ///     Gets the comment that was written
        /// </summary>
        /// <value>
        ///     The comment that was written
        /// </value>
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public CommentContent Content { get; }

        /// <summary>
        /// This type is built by client code to be sent, not read back. Wrapping the id in its own
        /// object makes it serialize as "parent": {"id": N}, for example {"parent":{"id":42}} for
        /// parentId 42. Because null members are ignored, a null inline leaves the "inline" key out
        /// entirely instead of writing "inline": null.
        /// </summary>
        public CommentReply(int parentId, CommentInline inline, CommentContent content)
        {
            // Only the id is carried in the parent object, and it always becomes a new
            // CommentReplyParent. Parent is therefore never null, even when parentId is 0.
            Parent = new CommentReplyParent(parentId);
            Inline = inline;
            Content = content;
        }
    }

    public class Comment : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        ///     Gets the comment identifier
        /// </summary>
        /// <value>
        ///     The comment identifier
        /// </value>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; }

        /// <summary>
        ///     Date created
        /// </summary>
        [JsonProperty("created_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CreatedOn { get; }

        /// <summary>
        ///     Gets the last updated on date.
        /// </summary>
        /// <value>
        ///     The last updated date
        /// </value>
        [JsonProperty("updated_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime UpdatedOn { get; }

        /// <summary>
        ///     Gets the author.
        /// </summary>
        /// <value>
        ///     The author
        /// </value>
        [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
        public Owner Author { get; }

        /// <summary>
        ///     Gets the comment that this comment was written for
        /// </summary>
        /// <value>
        ///     Parent comment
        /// </value>
        [JsonProperty("parent", NullValueHandling = NullValueHandling.Ignore)]
        public Comment Parent { get; }

        /// <summary>
        ///     Gets if this comment is deleted
        /// </summary>
        /// <value>
        ///     If the comment is deleted
        /// </value>
        [JsonProperty("deleted", NullValueHandling = NullValueHandling.Ignore)]
        public bool Deleted { get; }

        [JsonProperty("inline", NullValueHandling = NullValueHandling.Ignore)]
        public CommentInline Inline { get; }

        /// <summary>
        ///     Gets the comment that was written
        /// </summary>
        /// <value>
        ///     The comment that was written
        /// </value>
        [JsonProperty("content", NullValueHandling = NullValueHandling.Ignore)]
        public CommentContent Content { get; }

        /// <summary>
        /// The properties are get-only, so a JSON value reaches an object only through the
        /// constructor parameter of the same name, ignoring case. created_on and updated_on are
        /// named to match their keys. When a key is absent, the value-type members fall back to
        /// their defaults: Id becomes 0, Deleted becomes false and the dates become
        /// DateTime.MinValue.
        /// </summary>
        [JsonConstructor]
        public Comment(
            int id,
            DateTime created_on,
            DateTime updated_on,
            Owner author,
            Comment parent,
            bool deleted,
            CommentInline inline,
            CommentContent content,
            Guid? uuid,
            Links links)
            : base(uuid, links)
        {
            Id = id;
            CreatedOn = created_on;
            UpdatedOn = updated_on;
            Author = author;
            // Parent uses the same Comment type, so a reply can nest its parent comment and that
            // parent can nest its own. The chain ends wherever a "parent" key is absent, which
            // leaves Parent null.
            Parent = parent;
            Deleted = deleted;
            Inline = inline;
            Content = content;
        }
    }

    /// <summary>
    /// A file-scoped comment has no line numbers. To and From are nullable so they can stay null in
    /// that case, and because null members are ignored they are then dropped from the output.
    /// </summary>
    public class CommentInline
    {
        /// <summary>
        ///     Gets the to file line the comment is for
        /// </summary>
        /// <value>
        ///     To file line
        /// </value>
        [JsonProperty("to", NullValueHandling = NullValueHandling.Ignore)]
        public int? To { get; }

        /// <summary>
        ///     Gets the from file line the comment is for
        /// </summary>
        /// <value>
        ///     From file line
        /// </value>
        [JsonProperty("from", NullValueHandling = NullValueHandling.Ignore)]
        public int? From { get; }

        /// <summary>
        ///     Gets the file path this comment is for
        /// </summary>
        /// <value>
        ///     File path
        /// </value>
        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; }

        /// <summary>
        /// Either To or From, or both, can be null. The path is stored as given and is not checked
        /// in any way.
        /// </summary>
        [JsonConstructor]
        public CommentInline(int? to, int? from, string path)
        {
            To = to;
            From = from;
            Path = path;
        }
    }

    public class CommentContent
    {
        /// <summary>
        ///     Gets the raw content.
        /// </summary>
        /// <value>
        ///     The raw content.
        /// </value>
        [JsonProperty("raw", NullValueHandling = NullValueHandling.Ignore)]
        public string Raw { get; }

        [JsonConstructor]
        public CommentContent(string raw)
        {
            Raw = raw;
        }
    }

    /// <summary>
    /// This type serializes to exactly {"id": N}. It is used only to point a new reply at an
    /// existing comment.
    /// </summary>
    public class CommentReplyParent
    {
        /// <summary>
        ///     Gets the parent comment identifier.
        /// </summary>
        /// <value>
        ///     The parent comment identifier.
        /// </value>
        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; }

        public CommentReplyParent(int id)
        {
            Id = id;
        }
    }

    /// <summary>
    ///     <see href="https://developer.atlassian.com/cloud/bitbucket/rest/api-group-source/#api-repositories-workspace-repo-slug-filepath-get" />
    /// </summary>
    public class CommitFile : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        ///     Gets the file path
        /// </summary>
        /// <value>
        ///     Path to file
        /// </value>
        [JsonProperty("path", NullValueHandling = NullValueHandling.Ignore)]
        public string Path { get; }

        /// <summary>
        ///     Gets the type of response object
        /// </summary>
        /// <value>
        ///    'commit_file' or 'commit_directory'
        /// </value>
        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string ObjectType { get; }

        /// <summary>
        ///     Gets the commit that this represents
        /// </summary>
        /// <value>
        ///     Commit this file is from
        /// </value>
        [JsonProperty("commit", NullValueHandling = NullValueHandling.Ignore)]
        public BaseCommit Commit { get; }

        [JsonProperty("attributes", NullValueHandling = NullValueHandling.Ignore)]
        public string Attributes { get; }

        /// <summary>
        /// The serializer can use this constructor even though it is protected, because it is
        /// marked [JsonConstructor]. Outside code cannot call it, so instances come only from
        /// deserialization or from subclasses.
        /// </summary>
        [JsonConstructor]
        protected CommitFile(
            string path,
            BaseCommit commit,
            string objectType,
            string attributes,
            Guid? uuid,
            Links links)
            : base(uuid, links)
        {
            Path = path;
            Commit = commit;
            Attributes = attributes;
            ObjectType = objectType;
        }
    }

    public class Participant
    {
        [JsonProperty("user", NullValueHandling = NullValueHandling.Ignore)]
        public Owner User { get; }

        [JsonProperty("role", NullValueHandling = NullValueHandling.Ignore)]
        public string Role { get; }

        /// <summary>
        /// Approved is a non-nullable bool, so a participant whose JSON has no "approved" key reads
        /// as false.
        /// </summary>
        [JsonProperty("approved", NullValueHandling = NullValueHandling.Ignore)]
        public bool Approved { get; }

        /// <summary>
        /// This value is nullable, unlike the dates on the other types, so a missing timestamp
        /// stays null instead of becoming DateTime.MinValue.
        /// </summary>
        [JsonProperty("participated_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime? ParticipatedOn { get; }

        /// <summary>
        /// Parameters are bound to JSON keys by name, ignoring case. The parameters user, role and
        /// approved line up with their keys.
        /// </summary>
        [JsonConstructor]
        public Participant(
            Owner user,
            string role,
            bool approved,
            DateTime? participatedOn)
        {
            User = user;
            Role = role;
            Approved = approved;
            ParticipatedOn = participatedOn;
        }
    }

    /// <summary>
    ///     <see href="https://developer.atlassian.com/cloud/bitbucket/rest/api-group-pullrequests/#api-repositories-workspace-repo-slug-pullrequests-pull-request-id-get" />
    /// </summary>
    public class PullRequest : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        /// Every property here is get-only, so the serializer can fill it only through this
        /// constructor. Each parameter name must equal its JSON key, ignoring case, which is why
        /// the snake_case names such as comment_count and close_source_branch are kept. A parameter
        /// whose key is missing from the response gets its default value: 0 for the counts, false
        /// for close_source_branch, DateTime.MinValue for the dates, and null for the objects and
        /// lists.
        /// </summary>
        [JsonConstructor]
        protected PullRequest(
            int id,
            string title,
            string description,
            PullRequestSummary summary,
            string state,
            Owner author,
            List<Owner> reviewers,
            List<Participant> participants,
            int comment_count,
            int task_count,
            DateTime created_on,
            DateTime updated_on,
            PullRequestEndpoint source,
            PullRequestEndpoint destination,
            bool close_source_branch,
            Owner closed_by,
            string reason,
            Guid? uuid,
            Links links)
            : base(uuid, links)
        {
            Id = id;
            Title = title;
            Description = description;
            Summary = summary;
            State = state;
            Author = author;
            Reviewers = reviewers;
            Participants = participants;
            CommentCount = comment_count;
            TaskCount = task_count;
            CreatedDate = created_on;
            LastUpdatedDate = updated_on;
            Source = source;
            Destination = destination;
            CloseSourceBranch = close_source_branch;
            ClosedBy = closed_by;
            ClosedReason = reason;
        }

        [JsonProperty("id", NullValueHandling = NullValueHandling.Ignore)]
        public int Id { get; }

        /// <summary>
        ///     Gets the pull request title.
        /// </summary>
        /// <value>
        ///     Pull request title
        /// </value>
        [JsonProperty("title", NullValueHandling = NullValueHandling.Ignore)]
        public string Title { get; }

        /// <summary>
        ///     Gets the pull request description.
        /// </summary>
        /// <value>
        ///     Pull request description
        /// </value>
        [JsonProperty("description", NullValueHandling = NullValueHandling.Ignore)]
        public string Description { get; }

        /// <summary>
        ///     Gets the summary.
        /// </summary>
        /// <value>
        ///     The summary.
        /// </value>
        [JsonProperty("summary", NullValueHandling = NullValueHandling.Ignore)]
        public PullRequestSummary Summary { get; }

        /// <summary>
        ///     Gets the pull request state.
        /// </summary>
        /// <value>
        ///     Values- OPEN | RESOLVED | CLOSED | DECLINED | MERGED
        /// </value>
        [JsonProperty("state", NullValueHandling = NullValueHandling.Ignore)]
        public string State { get; }

        /// <summary>
        ///     Gets the author
        /// </summary>
        /// <value>
        ///     Pull request author
        /// </value>
        [JsonProperty("author", NullValueHandling = NullValueHandling.Ignore)]
        public Owner Author { get; }

        /// <summary>
        ///     Gets the list of people assigned to review this pull request
        /// </summary>
        /// <value>
        ///     List of reviewers
        /// </value>
        [JsonProperty("reviewers", NullValueHandling = NullValueHandling.Ignore)]
        public List<Owner> Reviewers { get; }

        /// <summary>
        ///     Gets the users that participated in this pull request.
        ///     NOTE: this does NOT contain users that are just reviewers
        /// </summary>
        /// <value>
        ///     Users who participated in this pull request
        /// </value>
        [JsonProperty("participants", NullValueHandling = NullValueHandling.Ignore)]
        public List<Participant> Participants { get; }

        /// <summary>
        ///     Gets the number of comments on this pull request
        /// </summary>
        /// <value>
        ///     Number of comments
        /// </value>
        [JsonProperty("comment_count", NullValueHandling = NullValueHandling.Ignore)]
        public int CommentCount { get; }

        /// <summary>
        ///     Gets the number of tasks under review
        /// </summary>
        /// <value>
        ///     Number of task open or closed
        /// </value>
        [JsonProperty("task_count", NullValueHandling = NullValueHandling.Ignore)]
        public int TaskCount { get; }

        /// <summary>
        ///     Date when this pull request was created
        /// </summary>
        [JsonProperty("created_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime CreatedDate { get; }

        /// <summary>
        ///     Gets the date last updated
        /// </summary>
        /// <value>
        ///     Last date pull request was updated
        /// </value>
        [JsonProperty("updated_on", NullValueHandling = NullValueHandling.Ignore)]
        public DateTime LastUpdatedDate { get; }

        [JsonProperty("source", NullValueHandling = NullValueHandling.Ignore)]
        public PullRequestEndpoint Source { get; }

        [JsonProperty("destination", NullValueHandling = NullValueHandling.Ignore)]
        public PullRequestEndpoint Destination { get; }

        [JsonProperty("close_source_branch", NullValueHandling = NullValueHandling.Ignore)]
        public bool CloseSourceBranch { get; }

        [JsonProperty("closed_by", NullValueHandling = NullValueHandling.Ignore)]
        public Owner ClosedBy { get; }

        [JsonProperty("reason", NullValueHandling = NullValueHandling.Ignore)]
        public string ClosedReason { get; }
    }

    /// <summary>
    /// This type has no constructor and only public setters. The serializer creates it with the
    /// implicit parameterless constructor and then assigns each key it finds, so any absent key
    /// leaves that property null.
    /// </summary>
    public class PullRequestSummary
    {
        /// <summary>
        ///     Gets the raw content of the summary.
        /// </summary>
        /// <value>
        ///     The original content.
        /// </value>
        [JsonProperty("raw", NullValueHandling = NullValueHandling.Ignore)]
        public string Content { get; set; }

        /// <summary>
        ///     Gets the markup language.
        /// </summary>
        /// <value>
        ///     markdown/wiki/etc..
        /// </value>
        [JsonProperty("markup", NullValueHandling = NullValueHandling.Ignore)]
        public string Markup { get; set; }

        /// <summary>
        ///     Gets the rendered version of the content
        /// </summary>
        /// <value>
        ///     The rendered content.
        /// </value>
        [JsonProperty("html", NullValueHandling = NullValueHandling.Ignore)]
        public string HTML { get; set; }
    }

    /// <summary>
    /// No [JsonConstructor] is needed here, because this single public constructor is the one the
    /// serializer falls back to. Its parameters branch and commit match their JSON keys directly.
    /// </summary>
    public class PullRequestEndpoint
    {
        /// <summary>
        ///     Gets the name of the branch this endpoint represents
        /// </summary>
        /// <value>
        ///     Branch name
        /// </value>
        [JsonProperty("branch", NullValueHandling = NullValueHandling.Ignore)]
        public PullRequestBranchName Branch { get; }

        /// <summary>
        ///     Gets the commit.
        /// </summary>
        /// <value>
        ///     The commit this branch represents
        /// </value>
        [JsonProperty("commit", NullValueHandling = NullValueHandling.Ignore)]
        public PullRequestBranchCommit Commit { get; }

        public PullRequestEndpoint(
            PullRequestBranchName branch,
            PullRequestBranchCommit commit)
        {
            Branch = branch;
            Commit = commit;
        }
    }

    /// <summary>
    /// This type adds no members of its own. It exists so that an endpoint's "commit" can be
    /// deserialized into a concrete type, since AbstractCommit itself cannot be instantiated.
    /// </summary>
    public class PullRequestBranchCommit : AbstractCommit
    {
        /// <summary>
        /// This constructor only passes the value through. The JSON key stays "hash", as inherited
        /// from AbstractCommit, and it is mapped to SHA.
        /// </summary>
        public PullRequestBranchCommit(string sha) : base(sha)
        {
        }
    }

    public class RepositoryDiffStat
    {
        /// <summary>
        ///     Gets the status
        /// </summary>
        /// <value>
        ///     The diff status
        /// </value>
        [JsonProperty("status", NullValueHandling = NullValueHandling.Ignore)]
        public string Status { get; }

        /// <summary>
        ///     Gets the lines added.
        /// </summary>
        /// <value>
        ///     The lines added.
        /// </value>
        [JsonProperty("lines_added", NullValueHandling = NullValueHandling.Ignore)]
        public int LinesAdded { get; }

        /// <summary>
        ///     Gets the lines removed.
        /// </summary>
        /// <value>
        ///     The lines removed.
        /// </value>
        [JsonProperty("lines_removed", NullValueHandling = NullValueHandling.Ignore)]
        public int LinesRemoved { get; }

        /// <summary>
        ///     Gets the previous file
        /// </summary>
        /// <value>
        ///     The previous file.
        /// </value>
        [JsonProperty("old", NullValueHandling = NullValueHandling.Ignore)]
        public CommitFile OldFile { get; set; }

        [JsonProperty("new", NullValueHandling = NullValueHandling.Ignore)]
        public CommitFile NewFile { get; set; }

        /// <summary>
        /// The serializer matches parameters to JSON keys by name, ignoring case, so lines_added
        /// and lines_removed pick up their keys directly. OldFile and NewFile also have public
        /// setters, so the serializer can assign them after construction as well.
        /// </summary>
        [JsonConstructor]
        public RepositoryDiffStat(
            string status,
            int lines_added,
            int lines_removed,
            CommitFile old,
            CommitFile new_file)
        {
            // Status is stored exactly as received. No set of allowed values is enforced here.
            Status = status;
            LinesAdded = lines_added;
            LinesRemoved = lines_removed;
            OldFile = old;
            NewFile = new_file;
        }
    }

    public class Workspace : AbstractLinkedBitbucketEntity
    {
        /// <summary>
        /// This is the only public constructor and it is not marked, so the serializer uses it and
        /// binds uuid, slug, type and links by name.
        /// </summary>
        public Workspace(
            Guid? uuid,
            string slug,
            string type,
            Links links)
            : base(uuid, links)
        {
            Slug = slug;
            Type = type;
        }

        /// <summary>
        ///     Gets the (workspace)/(owner)
        /// </summary>
        /// <value>
        ///     workspace/owner
        /// </value>
        [JsonProperty("type")]
        public string Type { get; set; }

        [JsonProperty("slug", NullValueHandling = NullValueHandling.Ignore)]
        public string Slug { get; }
    }

    public class WorkspaceAccessResponse
    {
        /// <summary>
        /// Only type is kept from these arguments. The rest are accepted so the serializer can bind
        /// every key, and then they are dropped. IsAdministrator and Workspace are filled through
        /// their setters after construction instead.
        /// </summary>
        public WorkspaceAccessResponse(
            Guid? uuid,
            string name,
            bool isPrivate,
            string slug,
            DateTime? createdOn,
            string type,
            Links links)
        {
            Type = type;
        }

        [JsonProperty("type", NullValueHandling = NullValueHandling.Ignore)]
        public string Type { get; }

        /// <summary>
        /// This property has no null handling and is a non-nullable bool. A response without
        /// "administrator" therefore leaves it false.
        /// </summary>
        [JsonProperty("administrator")]
        public bool IsAdministrator { get; set; }

        [JsonProperty("workspace")]
        public Workspace Workspace { get; set; }
    }
}
