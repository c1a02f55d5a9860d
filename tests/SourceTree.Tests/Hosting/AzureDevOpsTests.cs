/*
 * Checks the Azure DevOps host against the shared hosting fixture. An account is built from the
 * host's auth scheme, with a personal access token saved as its secret. That account then signs
 * in, reads the user, lists projects and repositories, and creates a repository. Users, projects
 * and repositories are seeded in the fixture's Store before the host is called, and the listings
 * show only projects the user belongs to.
 */
using System.Linq;
using System.Threading.Tasks;
using SourceTree.Accounts;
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
    public class AzureDevOpsTests
    {
        private readonly HostingFixture _f;

        public AzureDevOpsTests(HostingFixture f)
        {
            _f = f;
        }

        private IScmHost Host => _f.Host(Labels.HostVstsName);

        [Fact]
        public async Task AnAccountIsAddedByTokenItsProjectsRepositoriesListedAndOneCreated()
        {
            _f.Store.AddUser("ado-ann", null, "ado-pat-of-ann");
            _f.Store.AddGroup("ado-proj", "ADO Project", "ado-ann");
            _f.Store.AddGroup("ado-else", "Elsewhere");
            _f.Store.AddRepo("ado-proj", "existing", isPrivate: true);
            _f.Store.AddRepo("ado-else", "hidden", isPrivate: true);
            // Single() requires the host to offer exactly one auth scheme; the token is saved as
            // the secret through the account's authentication manager.
            var account = new ScmAccount(Host.CreateInstance(_f.Url), Host.SupportedAuthSchemes.Single().NewCredentials("ann@example.invalid"), true);
            _f.Exports.GetExportedValue<IAuthenticationUIManager>().GetAuthenticationManager(account).SaveSecret(account, "ado-pat-of-ann".ToSecureString());

            Assert.True((await Host.CheckLogin(account)).Success);
            Assert.Equal("ado-ann@example.invalid", (await Host.GetCurrentUserDetails(account)).Result.Username);
            // A token passed to CheckLogin is used instead of the stored one, so a wrong one
            // throws.
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account, "not-the-pat"));

            var parameters = new HostingRepoListParams(account);
            Assert.Equal("ADO Project", Assert.Single((await Host.ListGroupingsForUser(parameters, 1)).Result.Items).Login);
            var existing = Assert.Single((await Host.ListRepositoriesForUser(parameters, 1, null)).Result.Items);
            // Projects are named by display name, and the space in that name is escaped as %20 in
            // the clone URL.
            Assert.Equal(("existing", "ADO Project", $"{_f.Url}/ADO%20Project/_git/existing"), (existing.Name, existing.Owner, existing.HttpsCloneUrl));

            var created = (await Host.CreateRepository(account, "made", "ADO Project", null, null, true, RepoType.Git)).Result;
            Assert.Equal($"{_f.Url}/ADO%20Project/_git/made", created.HttpsCloneUrl);
            Assert.Equal(new[] { "existing", "made" }, (await HostingFixture.Page(account, null, 1)).Items.Select(r => r.Name));

            _f.Store.AddGroup("ado-two", "Second", "ado-ann");
            _f.Store.AddRepo("ado-two", "other", isPrivate: true);
            var project = (await Host.ListGroupingsForUser(parameters, 1)).Result.Items.Single(g => g.Login == "ADO Project");
            Assert.Equal(new[] { "existing", "made" }, (await Host.ListRepositoriesForGroupings(parameters, project, 1, null)).Result.Items.Select(r => r.Name));
            // An SSH remote on vs-ssh.visualstudio.com is turned into an https pull request
            // address under dev.azure.com, with the branch as sourceRef.
            Assert.Equal("https://dev.azure.com/org/proj/_git/repo/pullrequestcreate?sourceRef=f", Host.GetPullRequestUri("https://dev.azure.com/org", "x@vs-ssh.visualstudio.com:v3/org/proj/repo", "f", null).AbsoluteUri);

            _f.Store.AddGroup("ado-test", "Test Project", "ado-ann");
            // With no project named, creation throws here, where the user belongs to several
            // projects.
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CreateRepository(account, "unplaced", null, null, null, true, RepoType.Git));
        }
    }
}
