using System.Linq;
using System.Threading.Tasks;
using SourceTree.Accounts;
using SourceTree.Api.Account.Basic;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Api.Host.Scm.Model;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    [Collection("Hosting")]
    public class GitLabTests
    {
        private readonly HostingFixture _f;

        public GitLabTests(HostingFixture f)
        {
            _f = f;
        }

        private IScmHost Host => _f.Host(Labels.HostGitLabCeName);

        /// <summary>An account on the stand-in with its secret saved by the scheme's manager, as the account wizard does.</summary>
        private ScmAccount AddAccount(IUserCredentials credentials, string secret)
        {
            var account = new ScmAccount(Host.CreateInstance(_f.Url), credentials, true);
            _f.Exports.GetExportedValue<IAuthenticationUIManager>().GetAuthenticationManager(account).SaveSecret(account, secret.ToSecureString());
            return account;
        }

        /// <summary>
        /// The token is "glpat-" plus the name padded to 20 chars with 'x': "gl-ann" gives
        /// "glpat-gl-ann" followed by 14 'x', 26 chars in all.
        /// </summary>
        private ScmAccount AddTokenAccount(string name) =>
            AddAccount(Host.SupportedAuthSchemes.Single().NewCredentials(name), _f.Store.AddUser(name, "pw-" + name, "glpat-" + name.PadRight(20, 'x')).Token);

        /// <summary>
        /// Page 1 of the user's own repos, optionally filtered by a search term.
        /// </summary>
        private static Task<PaginatedCollection<HostedRepo>> Personal(IAccount account, string searchFor = null) => HostingFixture.Page(account, null, 1, searchFor);

        [Fact]
        public async Task AnAccountIsAddedByTokenAndByPasswordWhileAWrongTokenIsRefused()
        {
            var token = AddTokenAccount("gl-ann");
            _f.Store.AddUser("gl-abe", "pw-abe");
            // A password account still signs in, although the host offers only one scheme for new
            // accounts.
            var password = AddAccount(new BasicAuthCredentials("gl-abe"), "pw-abe");

            Assert.True((await Host.CheckLogin(token)).Success);
            Assert.True((await Host.CheckLogin(password)).Success);
            var details = (await Host.GetCurrentUserDetails(password)).Result;
            Assert.Equal(("gl-abe", "gl-abe@example.invalid"), (details.Username, details.Email));
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(token, "glpat-not-the-right-one"));
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(password, "wrong"));
        }

        [Fact]
        public async Task RepositoriesAreListedForTheUserAndForAGroup()
        {
            var account = AddTokenAccount("gl-bob");
            _f.Store.AddRepo("gl-bob", "Alpha");
            _f.Store.AddRepo("gl-bob", "Beta", isPrivate: true);
            _f.Store.AddGroup("gl-team", "GL Team", "gl-bob");
            _f.Store.AddGroup("gl-other", "GL Other");
            // 101 repos, so the group listing below must return more than 100 items from page 1.
            for (var i = 0; i < 101; i++) _f.Store.AddRepo("gl-team", "shared" + i, isPrivate: true);
            _f.Store.AddRepo("gl-other", "hidden", isPrivate: true);

            var own = (await Personal(account)).Items.ToList();
            // Only the user's two repos are listed, in creation order, each with its own private
            // flag.
            Assert.Equal(new[] { ("Alpha", false), ("Beta", true) }, own.Select(r => (r.Name, r.IsPrivate)));
            // The clone URL uses the lower-cased name.
            Assert.Equal($"{_f.Url}/gl-bob/alpha.git", own[0].HttpsCloneUrl);
            // "alp" finds "Alpha", so the search ignores case.
            Assert.Equal("Alpha", Assert.Single((await Personal(account, "alp")).Items).Name);

            // gl-other has no members, so only the team the user belongs to is listed.
            var team = Assert.Single((await Host.ListGroupingsForUser(new HostingRepoListParams(account), 1)).Result.Items);
            Assert.Equal("GL Team", team.Login);
            var shared = await HostingFixture.Page(account, team, 1);
            Assert.Equal(101, shared.Items.Count());
            Assert.All(shared.Items, r => Assert.Equal("gl-team", r.Group));
            // User info in the clone URL must not change the pull request address.
            Assert.Equal(Host.GetPullRequestUri(_f.Url, $"{_f.Url}/gl-team/sub/repo.git", "f", null), Host.GetPullRequestUri(_f.Url, _f.Url.Replace("://", "://gl-bob@") + "/gl-team/sub/repo.git", "f", null));
        }

        [Fact]
        public async Task RepositoriesCreatedInTheUsersSpaceAndInAGroupAreListed()
        {
            var account = AddTokenAccount("gl-cat");
            _f.Store.AddGroup("gl-cats", "GL Cats", "gl-cat");

            var mine = (await Host.CreateRepository(account, "Made Here", null, "made by the test", null, true, RepoType.Git)).Result;
            // The owner is given by display name, but the repo ends up under the group's path
            // "gl-cats".
            var theirs = (await Host.CreateRepository(account, "Team Made", "GL Cats", null, null, false, RepoType.Git)).Result;

            Assert.Equal(($"{_f.Url}/gl-cat/made-here.git", $"{_f.Url}/gl-cats/team-made.git"), (mine.HttpsCloneUrl, theirs.HttpsCloneUrl));
            Assert.Contains((await Personal(account)).Items, r => r.Name == "Made Here" && r.IsPrivate && r.Description == "made by the test");
            var team = (await Host.ListGroupingsForUser(new HostingRepoListParams(account), 1)).Result.Items.Single();
            Assert.Contains((await HostingFixture.Page(account, team, 1)).Items, r => r.Name == "Team Made" && !r.IsPrivate);
        }
    }
}
