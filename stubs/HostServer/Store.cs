// Stand-in for the hosting services' accounts and repositories: the in-memory data every host's routes share.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace HostServer
{
    public class User
    {
        public string Name, Password, Token, DisplayName, Email, RefreshToken;
        public int Id;
        /// <summary>Requests the current Token still serves on Bitbucket Cloud before it expires.</summary>
        public int TokenUses = int.MaxValue;
        public Guid Uuid = Guid.NewGuid();
        public List<string> Follows = new List<string>();
    }

    /// <summary>A grouping of repositories: a Bitbucket Server project, a Bitbucket Cloud workspace, an organisation.</summary>
    public class Group
    {
        public string Key, Name, Description;
        public int Id;
        public Guid Uuid = Guid.NewGuid();
        public bool IsPersonal;
        public List<string> Members = new List<string>();
    }

    public class Comment
    {
        public int Id, ParentId;
        public string Author, Text, Path;
        public DateTime Created = DateTime.UtcNow;
    }

    public class PullRequest
    {
        public int Id;
        public string Title, Author, Source, Destination, State = "OPEN";
        public DateTime Created = DateTime.UtcNow;
        public HashSet<string> Approvals = new HashSet<string>();
        public List<Comment> Comments = new List<Comment>();
    }

    public class Repo
    {
        public string Owner, Slug, Name, Scm = "git", Description, Language = "";
        public bool IsPrivate;
        public int Id;
        public Guid Uuid = Guid.NewGuid();
        public DateTime Created = DateTime.UtcNow;
        public List<PullRequest> PullRequests = new List<PullRequest>();
        public string FullName => Owner + "/" + Slug;
    }

    /// <summary>
    /// Everything is held in memory and is lost when the process ends, unlike the hosted services.
    /// </summary>
    public class Store
    {
        private readonly object gate = new object();
        /// <summary>
        /// One counter numbers users, groups, repositories and comments, so no two of these share
        /// an id, whereas the hosts number each kind separately.
        /// </summary>
        private int nextId;
        public readonly List<User> Users = new List<User>();
        public readonly List<Group> Groups = new List<Group>();
        public readonly List<Repo> Repos = new List<Repo>();
        public readonly List<string> Received = new List<string>();

        public T Locked<T>(Func<T> f) { lock (gate) return f(); }

        public User AddUser(string name, string password, string token = null, string email = null)
        {
            lock (gate)
            {
                var u = new User { Name = name, Password = password, Token = token, DisplayName = name, Email = email ?? name + "@example.invalid", Id = ++nextId };
                Users.Add(u);
                return u;
            }
        }

        public Group AddGroup(string key, string name, params string[] members)
        {
            lock (gate)
            {
                var g = new Group { Key = key, Name = name, Id = ++nextId };
                g.Members.AddRange(members);
                Groups.Add(g);
                return g;
            }
        }

        /// <summary>Adds a repository; null when the owner already holds one with that slug.</summary>
        public Repo AddRepo(string owner, string name, bool isPrivate = false, string description = null, string scm = "git", string slug = null)
        {
            lock (gate)
            {
                slug = Slugify(slug ?? name);
                if (FindRepo(owner, slug) != null) return null;
                var r = new Repo { Owner = owner, Name = name, Slug = slug, IsPrivate = isPrivate, Description = description ?? "", Scm = scm ?? "git", Id = ++nextId };
                Repos.Add(r);
                return r;
            }
        }

        public PullRequest AddPullRequest(Repo repo, string title, string author, string source, string destination)
        {
            lock (gate)
            {
                var pr = new PullRequest { Id = repo.PullRequests.Count + 1, Title = title, Author = author, Source = source, Destination = destination };
                repo.PullRequests.Add(pr);
                return pr;
            }
        }

        public Comment AddComment(PullRequest pr, string author, string text, int parentId = 0, string path = null)
        {
            lock (gate)
            {
                var c = new Comment { Id = ++nextId, Author = author, Text = text, ParentId = parentId, Path = path };
                pr.Comments.Add(c);
                return c;
            }
        }

        public Repo FindRepo(string owner, string slug) => Locked(() => Repos.FirstOrDefault(r => Same(r.Owner, owner) && Same(r.Slug, slug)));

        public User FindUser(string name) => Locked(() => Users.FirstOrDefault(u => Same(u.Name, name) || Same("{" + u.Uuid + "}", name)));

        public Group FindGroup(string key) => Locked(() => Groups.FirstOrDefault(g => Same(g.Key, key) || Same("{" + g.Uuid + "}", key)));

        /// <summary>Public repositories, the user's own (Cloud owner or Server "~name" project) and those of groups the user belongs to.</summary>
        public bool CanRead(User u, Repo r) => !r.IsPrivate || (u != null && IsMember(u, r.Owner));

        public bool IsMember(User u, string owner) => Same(owner, u.Name) || Same(owner, "~" + u.Name)
            || Locked(() => Groups.Any(g => Same(g.Key, owner) && g.Members.Any(m => Same(m, u.Name))));

        public List<Repo> ReposOf(string owner) => Locked(() => Repos.Where(r => Same(r.Owner, owner)).ToList());

        /// <summary>The user an Authorization header names: Basic name:password or name:token (the name or the user's e-mail), or Bearer/token with a token.</summary>
        public User Authenticate(string authorization)
        {
            if (string.IsNullOrEmpty(authorization)) return null;
            var parts = authorization.Split(' ', 2);
            if (parts.Length != 2) return null;
            if (parts[0].Equals("Basic", StringComparison.OrdinalIgnoreCase))
            {
                string pair;
                try { pair = Encoding.UTF8.GetString(Convert.FromBase64String(parts[1])); } catch (FormatException) { return null; }
                var i = pair.IndexOf(':');
                if (i < 0) return null;
                var (name, secret) = (pair.Substring(0, i), pair.Substring(i + 1));
                return Locked(() => Users.FirstOrDefault(u => (Same(u.Name, name) || Same(u.Email, name)) && (u.Password == secret || (u.Token != null && u.Token == secret))));
            }
            return Locked(() => Users.FirstOrDefault(u => u.Token != null && u.Token == parts[1]));
        }

        public static string Slugify(string name) => new string(name.Trim().ToLowerInvariant().Select(c => char.IsLetterOrDigit(c) || c == '.' || c == '_' ? c : '-').ToArray());

        public static bool Same(string a, string b) => string.Equals(a, b, StringComparison.OrdinalIgnoreCase);
    }
}
