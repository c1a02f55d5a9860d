/*
 * Checks the Bitbucket Cloud host through the shared hosting fixture, seeding Store users first
 * and reading secrets back through the fixture's secret manager. Basic, OAuth and API-token
 * accounts are each signed in through CheckLogin. The OAuth tests seed only a refresh token, under
 * the account Id plus "/refresh_token", so that sign-in has to go through renewal. Later tests
 * list repositories and workspaces page by page, create a repository and build web addresses from
 * clone URLs.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Sourcetree.Api.Account.APIToken;
using SourceTree.Api.Host.Scm;
using SourceTree.Exceptions;
using SourceTree.Localisation;
using SourceTree.Model;
using SourceTree.Security;
using SourceTree.Utils;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    [Collection("Hosting")]
    public class BitbucketCloudTests
    {
        private readonly HostingFixture _f;

        public BitbucketCloudTests(HostingFixture f)
        {
            _f = f;
        }

        private IScmHost Host => _f.Host(Labels.HostBitbucketName);

        /// <summary>
        /// Seeds a user, signs in with a password and copies the reported user Id into the
        /// credentials, so the account carries the server's Id before it is used for listings.
        /// </summary>
        private async Task<ScmAccount> SignIn(string name)
        {
            _f.Store.AddUser(name, "pw-" + name);
            var account = _f.AddAccount(Host, _f.Url, name, "pw-" + name);
            Assert.True((await Host.CheckLogin(account)).Success);
            account.Credentials.Id = (await Host.GetCurrentUserDetails(account)).Result.Id;
            return account;
        }

        [Fact]
        public async Task AnAccountIsCheckedFilledInAndItsSecretKeptWhileAWrongPasswordIsRefused()
        {
            var user = _f.Store.AddUser("bbc-ann", "pw-ann");
            var account = _f.AddAccount(Host, _f.Url, "bbc-ann", "pw-ann");

            Assert.True((await Host.CheckLogin(account)).Success);
            var details = (await Host.GetCurrentUserDetails(account)).Result;
            Assert.Equal(("bbc-ann", user.DisplayName, user.Email, user.Uuid.ToString()), (details.Username, details.DisplayName, details.Email, details.Id));
            // The password is stored in the host's REST category under the key made from the
            // username and the instance's base URL.
            Assert.Equal("pw-ann", _f.Secrets.ReadSecretByCategory(account.HostInstance.RestCredentialsCategory, CredentialHelper.GenerateCredentialsKey("bbc-ann", account.HostInstance.BaseUrl)).ToUnsecureString());
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account, "wrong"));
        }

        /// <summary>
        /// An OAuth account with no access token stored is renewed through the "oauth2.0" manager
        /// with its refresh token; a refused refresh token is deleted so the user is asked again.
        /// </summary>
        [Fact]
        public async Task AnOAuthAccountIsRenewedWithItsRefreshTokenAndADeadOneIsDropped()
        {
            var user = _f.Store.AddUser("bbc-eve", "pw-eve");
            user.RefreshToken = Guid.NewGuid().ToString("N");
            var account = new ScmAccount(Host.CreateInstance(_f.Url), new SourceTree.Api.Account.OAuth.TwoZero.OAuthTwoZeroCredentials("bbc-eve"), true);
            var category = account.HostInstance.RestCredentialsCategory;
            // Only a refresh token is saved; with no access token stored, CheckLogin has to renew,
            // and the new token is then saved under the bare account Id.
            _f.Secrets.SaveSecretByCategory(category, account.Id + "/refresh_token", "bbc-eve", user.RefreshToken);

            Assert.True((await Host.CheckLogin(account)).Success);
            Assert.Equal(user.Token, _f.Secrets.ReadSecretByCategory(category, account.Id).ToUnsecureString());

            _f.Secrets.DeleteSecretByCategory(category, account.Id);
            // Removing the access token and swapping in a refresh token the Store does not know
            // forces a refused renewal.
            _f.Secrets.SaveSecretByCategory(category, account.Id + "/refresh_token", "bbc-eve", "revoked");
            var refused = await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account));
            // The OAuth failure sits two levels inside the thrown RestApiException.
            Assert.IsType<OAuthAuthenticationException>(refused.InnerException.InnerException);
            Assert.Null(_f.Secrets.ReadSecretByCategory(category, account.Id + "/refresh_token"));
        }

        /// <summary>
        /// An expired access token is renewed and the call retried only for the stored token: a supplied
        /// token that has expired fails, and workspaces read before the renewal are kept.
        /// </summary>
        [Fact]
        public async Task AnExpiredTokenIsRenewedForTheStoredTokenAlone()
        {
            var user = _f.Store.AddUser("bbc-fay", "pw-fay");
            user.RefreshToken = Guid.NewGuid().ToString("N");
            var account = new ScmAccount(Host.CreateInstance(_f.Url), new SourceTree.Api.Account.OAuth.TwoZero.OAuthTwoZeroCredentials("bbc-fay"), true);
            _f.Secrets.SaveSecretByCategory(account.HostInstance.RestCredentialsCategory, account.Id + "/refresh_token", "bbc-fay", user.RefreshToken);
            // Thirty workspaces plus the user's own give the 31 groupings counted at the end.
            for (var i = 0; i < 30; i++) _f.Store.AddGroup("bbc-fay-w" + i, "Workspace " + i, "bbc-fay");
            Assert.True((await Host.CheckLogin(account)).Success);

            // With TokenUses at 0 the token counts as expired; a token passed in by the caller is
            // not renewed, so both calls throw.
            user.TokenUses = 0;
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.CheckLogin(account, user.Token));
            await Assert.ThrowsAnyAsync<RestApiException>(() => Host.GetCurrentUserDetails(account, user.Token));

            // Without a supplied token, the stored one is renewed and sign-in succeeds.
            Assert.True((await Host.CheckLogin(account)).Success);
            // With one use allowed, the grouping listing still returns all 31 entries.
            user.TokenUses = 1;
            Assert.Equal(31, (await Host.ListGroupingsForUser(new SourceTree.Api.Host.Model.HostingRepoListParams(account), 1)).Result.Items.Count());
        }

        /// <summary>An API-token account signs in with the e-mail and token typed at 022's prompt; the token is kept for the e-mail.</summary>
        [Fact]
        public async Task AnApiTokenAccountIsCheckedWithItsEmailAndItsTokenKept()
        {
            var user = _f.Store.AddUser("bbc-tia", "pw-tia", "token-tia");
            // The prompt double answers PromptForSecret as a user typing their e-mail and token
            // would.
            var prompt = Analytics.Double<IInteractionsManager>.Of(("PromptForSecret", a => new AuthenticationDetails { Success = true, User = user.Email, Password = "token-tia".ToSecureString() }));
            var manager = new APITokenAuthenticationManager(prompt, _f.Secrets);
            var account = new ScmAccount(Host.CreateInstance(_f.Url), manager.AuthenticationScheme.NewCredentials("bbc-tia"), true);

            Assert.True(await manager.PromptToRefreshSecretAsync(account, default));
            // Refreshing replaces the credentials' username, first given as bbc-tia, with the
            // e-mail.
            Assert.Equal(user.Email, account.Credentials.Username);
            Assert.True((await Host.CheckLogin(account)).Success);
        }

        [Fact]
        public async Task RepositoriesAreListedPageByPageForTheUserAndForAWorkspace()
        {
            var account = await SignIn("bbc-bob");
            // Twelve personal repositories at ten per page give pages of 10 and 2, while the
            // workspace's 31 come in pages of 30 and 1, so the two listings use different page
            // sizes.
            for (var i = 0; i < 12; i++) _f.Store.AddRepo("bbc-bob", "own" + i);
            _f.Store.AddGroup("bbc-team", "Team", "bbc-bob");
            for (var i = 0; i < 31; i++) _f.Store.AddRepo("bbc-team", "shared" + i, isPrivate: true);

            var first = await HostingFixture.Page(account, null, 1);
            var second = await HostingFixture.Page(account, null, 2);
            Assert.Equal((10, true, 2, false), (first.Items.Count(), first.HasMore, second.Items.Count(), second.HasMore));
            // The search text narrows page 1 to the single matching repository.
            Assert.Equal("own11", Assert.Single((await HostingFixture.Page(account, null, 1, "own11")).Items).Name);

            var workspaces = (await Host.ListGroupingsForUser(new SourceTree.Api.Host.Model.HostingRepoListParams(account), 1)).Result.Items.ToList();
            var team = workspaces.Single(w => w.Login == "bbc-team");
            Assert.Contains(workspaces, w => w.Login == "bbc-bob");
            var shared = await HostingFixture.Page(account, team, 1);
            var rest = await HostingFixture.Page(account, team, 2);
            Assert.Equal((30, true, 1, false), (shared.Items.Count(), shared.HasMore, rest.Items.Count(), rest.HasMore));
            // Each workspace repository names the workspace as its Group.
            Assert.All(shared.Items, r => Assert.Equal("bbc-team", r.Group));
        }

        [Fact]
        public async Task ACreatedRepositoryIsListed()
        {
            var account = await SignIn("bbc-cat");

            var created = (await Host.CreateRepository(account, "Made Here", null, "made by the test", null, true, RepoType.Git)).Result;

            // The name "Made Here" becomes the slug made-here under the user's own space, and the
            // true argument makes the repository private.
            Assert.Equal($"{_f.Url}/bbc-cat/made-here.git", created.HttpsCloneUrl);
            Assert.Contains((await HostingFixture.Page(account, null, 1)).Items, r => r.Name == "Made Here" && r.IsPrivate);
        }

        [Fact]
        public void PullRequestAndProjectAddressesAreBuiltFromTheCloneUrl()
        {
            var account = new ScmAccount(Host.CreateInstance(_f.Url), new SourceTree.Api.Account.Basic.BasicAuthCredentials("bbc-dan"), true);

            var pullRequest = Host.GetPullRequestUri(_f.Url, "https://bbc-dan@bitbucket.example/team/repo.git", "feature/a&b", "0123456789abcdef");
            var web = Host.GetProjectWebUrl(account, new RepositoryRemoteProjectLink { Identifier = "team/repo" });

            // The branch is escaped (/ as %2f, & as %26); neither the user name in the clone URL
            // nor the commit hash appears in the address.
            Assert.Equal($"{_f.Url}/team/repo/pull-request/new?source=feature%2fa%26b", pullRequest.AbsoluteUri);
            Assert.Equal($"{_f.Url}/team/repo", web);
        }
    }
}
