/*
 * Checks the Bitbucket Server host through the shared hosting fixture, giving base URLs with a
 * trailing slash. It signs in with a password and lists a user's personal repositories (project
 * key ~ plus the username) and a project's repositories page by page. It also creates a repository
 * and builds pull request and browse addresses from a clone URL.
 */
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    [Collection("Hosting")]
    public class BitbucketServerTests
    {
        private readonly HostingFixture _f;

        public BitbucketServerTests(HostingFixture f)
        {
            _f = f;
        }

        private IScmHost Host => _f.Host(Labels.HostStashName);

        [Fact]
        public async Task AnAccountIsCheckedFilledInAndItsSecretKeptWhileAWrongPasswordIsRefused()
        {
            var user = _f.Store.AddUser("bbs-ann", "pw-ann");
            var account = _f.AddAccount(Host, _f.Url + "/", "bbs-ann", "pw-ann");

            Assert.True((await Host.CheckLogin(account)).Success);
            var details = (await Host.GetCurrentUserDetails(account)).Result;
            // The Id reported is the Store's numeric user Id as text.
            Assert.Equal(("bbs-ann", user.DisplayName, user.Email, user.Id.ToString()), (details.Username, details.DisplayName, details.Email, details.Id));
            Assert.Equal("pw-ann", _f.Secrets.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey("bbs-ann", account.HostInstance.BaseUrl)).ToUnsecureString());
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account, "wrong"));
        }

        [Fact]
        public async Task PersonalAndProjectRepositoriesAreListedPageByPageAndACreatedOneIsAmongThem()
        {
            _f.Store.AddUser("bbs-bob", "pw-bob");
            var account = _f.AddAccount(Host, _f.Url + "/", "bbs-bob", "pw-bob");
            // Thirty personal repositories plus the one created below give 31, read as pages of 30
            // and 1.
            for (var i = 0; i < 30; i++) _f.Store.AddRepo("~bbs-bob", "own" + i, isPrivate: true);
            _f.Store.AddGroup("BBSP", "Platform", "bbs-bob");
            _f.Store.AddRepo("BBSP", "service");

            // With no project given, the repository is created in the personal space, so it
            // appears in the personal listing.
            var created = (await Host.CreateRepository(account, "Made Here", null, "made by the test", null, true, RepoType.Git)).Result;
            var first = await HostingFixture.Page(account, null, 1);
            var second = await HostingFixture.Page(account, null, 2);
            Assert.Equal((30, true, 1, false), (first.Items.Count(), first.HasMore, second.Items.Count(), second.HasMore));
            Assert.Contains(first.Items.Concat(second.Items), r => r.Slug == created.Slug && r.Name == "Made Here" && r.IsPrivate);

            // Projects are matched by display name, while each repository reports the project key
            // BBSP as its Owner.
            var project = (await Host.ListGroupingsForUser(new HostingRepoListParams(account), null)).Result.Items.Single(g => g.Login == "Platform");
            var service = (await HostingFixture.Page(account, project, 1)).Items.Single();
            Assert.Equal(("service", "BBSP", false), (service.Name, service.Owner, service.IsPrivate));
            Assert.EndsWith("/projects/BBSP/repos/service/browse", service.WebUrl);
        }

        [Fact]
        public void PullRequestAndProjectAddressesAreBuiltFromTheCloneUrl()
        {
            var account = new ScmAccount(Host.CreateInstance(_f.Url + "/"), new SourceTree.Api.Account.Basic.BasicAuthCredentials("bbs-dan"), true);

            var pullRequest = Host.GetPullRequestUri(_f.Url, $"{_f.Url}/scm/proj/repo.git", "feature/x", null);
            // The identifier PROJ/repo supplies both the project and the repository for the browse
            // address.
            var web = Host.GetProjectWebUrl(account, new RepositoryRemoteProjectLink { Identifier = "PROJ/repo", BaseUrl = _f.Url });

            // The /scm/proj/repo.git clone path maps to /projects/proj/repos/repo with its case
            // kept, and the / in the branch becomes %2f.
            Assert.Equal($"{_f.Url}/projects/proj/repos/repo/pull-requests?create&sourceBranch=feature%2fx", pullRequest.AbsoluteUri);
            Assert.StartsWith(_f.Url, web);
            Assert.EndsWith("/projects/PROJ/repos/repo/browse", web);
        }
    }
}
