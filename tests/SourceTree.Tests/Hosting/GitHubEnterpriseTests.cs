/*
 * Exercises the GitHub Enterprise host against HostingFixture's URL and store. It covers login
 * checks, user details, secret storage, repository paging and search, organisation listings, URL
 * building, and how HostingHandler pages results through its callback. Each test adds its own
 * users, organisations and repositories with distinct names, so data shared through the common
 * fixture does not collide.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Model;
using SourceTree.Api.Host.Scm;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Utils;
using SourceTree.ViewModel.Hosted;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    [Collection("Hosting")]
    public class GitHubEnterpriseTests
    {
        private readonly HostingFixture _f;

        public GitHubEnterpriseTests(HostingFixture f)
        {
            _f = f;
        }

        /// <summary>
        /// The host is looked up by its localised label every time the property is read.
        /// </summary>
        private IScmHost Host => _f.Host(Labels.HostGitHubEnterpriseName);

        [Fact]
        public async Task AnAccountIsCheckedFilledInAndItsSecretKeptWhileAWrongPasswordIsRefused()
        {
            var user = _f.Store.AddUser("ghe-ann", "pw-ann");
            // The base URL is given with a trailing slash.
            var account = _f.AddAccount(Host, _f.Url + "/", "ghe-ann", "pw-ann");

            Assert.True((await Host.CheckLogin(account)).Success);
            var details = (await Host.GetCurrentUserDetails(account)).Result;
            Assert.Equal(("ghe-ann", user.DisplayName, user.Email), (details.Username, details.DisplayName, details.Email));
            // The password is stored under the instance's REST credentials category, keyed by the
            // username and base URL.
            Assert.Equal("pw-ann", _f.Secrets.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey("ghe-ann", account.HostInstance.BaseUrl)).ToUnsecureString());
            // A wrong password makes CheckLogin throw. GetCurrentUserDetails instead returns an
            // unsuccessful result.
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account, "wrong"));
            Assert.False((await Host.GetCurrentUserDetails(account, "wrong")).Success);
        }

        [Fact]
        public async Task OwnAndOrganisationRepositoriesAreListedPageByPageFoundAndACreatedOneIsAmongThem()
        {
            _f.Store.AddUser("ghe-bob", "pw-bob");
            var account = _f.AddAccount(Host, _f.Url + "/", "ghe-bob", "pw-bob");
            for (var i = 0; i < 30; i++) _f.Store.AddRepo("ghe-bob", "own" + i);
            _f.Store.AddGroup("ghe-org", "Org", "ghe-bob");
            _f.Store.AddRepo("ghe-org", "tool", isPrivate: true);

            // The created repository brings the total of own repositories to 31.
            var created = (await Host.CreateRepository(account, "made-here", null, "made by the test", null, false, RepoType.Git)).Result;
            var first = await HostingFixture.Page(account, null, 1);
            var second = await HostingFixture.Page(account, null, 2);
            // 31 repositories split into a full page of 30 with more to come, then a page of 1.
            Assert.Equal((30, true, 1, false), (first.Items.Count(), first.HasMore, second.Items.Count(), second.HasMore));
            Assert.Contains(first.Items.Concat(second.Items), r => r.Name == created.Name && r.Name == "made-here");
            // The "own1" search matches own1 and own10 through own19. In sorted order the first
            // three are own1, own10 and own11.
            Assert.Equal(new[] { "own1", "own10", "own11" }, (await HostingFixture.Page(account, null, 1, "own1")).Items.Select(r => r.Name).OrderBy(n => n).Take(3));

            // The user belongs to exactly one organisation, which is then listed on its own page.
            var org = (await Host.ListGroupingsForUser(new HostingRepoListParams(account), null)).Result.Items.Single();
            var tool = (await HostingFixture.Page(account, org, 1)).Items.Single();
            // The clone URL is built from the base URL, the group and the repository name,
            // followed by ".git".
            Assert.Equal(("tool", "ghe-org", true, $"{_f.Url}/ghe-org/tool.git"), (tool.Name, tool.Group, tool.IsPrivate, tool.HttpsCloneUrl));
        }

        [Fact]
        public async Task TheHostedProjectsListGetsEveryPageOfOwnFollowedAndOrganisationRepositoriesUntilTheCallbackStops()
        {
            // The followed repository belongs to an organisation, so it appears once as followed
            // as well as among the organisation's repositories.
            _f.Store.AddUser("ghe-eve", "pw-eve").Follows.Add("ghe-org2/watched");
            var account = _f.AddAccount(Host, _f.Url + "/", "ghe-eve", "pw-eve");
            for (var i = 0; i < 31; i++) _f.Store.AddRepo("ghe-eve", "own" + i);
            _f.Store.AddGroup("ghe-org2", "Org", "ghe-eve");
            _f.Store.AddRepo("ghe-org2", "watched");
            _f.Store.AddRepo("ghe-org2", "other");
            var handler = new HostingHandler(null, null, _f.Exports.GetExportedValue<IHostManager>());

            var pages = new List<string[]>();
            // The callback runs once per page and returns true to continue. The 31 own
            // repositories give pages of 30 and 1, then come the followed page ["watched"] and the
            // organisation's 2 repositories.
            Assert.True(await handler.GetRepositories(new HostingRepoListParams(account), (p, r) => { pages.Add(r.Result.Select(x => x.Name).ToArray()); return true; }));
            Assert.Equal(new[] { 30, 1, 1, 2 }, pages.Select(p => p.Length));
            Assert.Equal(new[] { "watched" }, pages[2]);
            var found = await HostingFixture.Page(account, null, 1, "own");
            Assert.Equal((30, true), (found.Items.Count(), found.HasMore));

            var calls = 0;
            // The callback returns false on its first call, since ++calls < 0 is false when calls
            // becomes 1. GetRepositories then stops after that one page and reports false.
            Assert.False(await handler.GetRepositories(new HostingRepoListParams(account), (p, r) => ++calls < 0));
            Assert.Equal(1, calls);
        }

        [Fact]
        public void PullRequestAndProjectAddressesAreBuiltFromTheCloneUrl()
        {
            // The account is built directly from a host instance rather than added through the
            // fixture.
            var account = new ScmAccount(Host.CreateInstance(_f.Url + "/"), new SourceTree.Api.Account.Basic.BasicAuthCredentials("ghe-dan"), true);

            var pullRequest = Host.GetPullRequestUri(_f.Url, $"{_f.Url}/owner/repo.git", "feature/x", null);
            var web = Host.GetProjectWebUrl(account, new RepositoryRemoteProjectLink { Identifier = "owner/repo" });

            // The branch "feature/x" is escaped to "feature%2fx" in the compare path.
            Assert.Equal($"{_f.Url}/owner/repo/compare/feature%2fx?expand=1", pullRequest.AbsoluteUri);
            Assert.Equal($"{_f.Url}/owner/repo", web);
        }
    }
}
