/*
 * Runs the Bitbucket client library against an in-process test server and checks that the
 * Refit-based 2.0 and 1.0 clients return the data seeded in Server.Store. Each test instance adds
 * its own user with a random name suffix, so tests can share the server without clashing. Auth and
 * Client build basic-auth clients for that user. Data is seeded either through the API, as with
 * repository posts, or straight into the store with AddRepo, AddPullRequest and Follows.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Http;
using System.Text;
using System.Threading.Tasks;
using BitbucKit.Net.Api.Model.TwoZero;
using BitbucKit.Net.Refit;
using BitbucKit.Net.Refit.Client.TwoZero;
using HostServer;
using Refit;
using Xunit;

namespace SourceTree.Tests.Libraries
{
    public class BitbucketCloudTests
    {
        private const string UA = "SourceTree-Tests";
        /// <summary>
        /// The first 8 of the 32 hex digits of an "N"-formatted Guid make the name unique per
        /// instance; "secret" must match the default password in Client.
        /// </summary>
        private readonly User user = Server.Store.AddUser("cloud" + Guid.NewGuid().ToString("N").Substring(0, 8), "secret");

        /// <summary>
        /// The factory yields the scheme "Basic" and base64 of "name:password", so a wrong password
        /// still sends a well-formed header.
        /// </summary>
        private Func<Task<Tuple<string, string>>> Auth(string password) =>
            () => Task.FromResult(Tuple.Create("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Name + ":" + password))));

        private BitbucketTwoZeroClient Client(string password = "secret") => new BitbucketTwoZeroClient(Server.Start() + "/2.0", Auth(password));

        /// <summary>
        /// Only four arguments are filled in; every other field is left null.
        /// </summary>
        private static Repository NewRepository(string name, bool isPrivate) =>
            new Repository(null, "git", null, "made by a test", null, name, null, null, null, null, null, null, isPrivate, null, null);

        [Fact]
        public async Task RepositoriesAreCreatedListedPageByPageAndFetched()
        {
            var repos = Client().RepositoriesClient;
            foreach (var name in new[] { "alpha", "beta", "gamma" })
            {
                // Only "beta" is private, which the Get check further down relies on.
                Assert.Equal(name, (await repos.Post(UA, user.Name, name, NewRepository(name, name == "beta"))).Name);
            }

            // The owner is passed as the user's UUID wrapped in braces; page 1 with size 2 returns
            // the first two repositories in creation order.
            var first = await repos.GetByOwner(UA, "{" + user.Uuid + "}", 1, 2);
            Assert.Equal(new[] { "alpha", "beta" }, first.Values.Select(r => r.Name));
            var second = await repos.GetByOwner(UA, "{" + user.Uuid + "}", 2, 2);
            // Three repositories split into pages of two leave only "gamma" on page 2, and its
            // Next link is null because no page follows.
            Assert.Equal(("gamma", (Uri)null), (second.Values.Single().Name, second.Next));
            Assert.NotNull(first.Next);
            // The query filters by name with the ~ operator, and only "beta" contains "bet".
            Assert.Equal("beta", (await repos.GetByOwner(UA, user.Name, null, 30, "name ~ \"bet\"")).Values.Single().Name);

            var beta = await repos.Get(UA, user.Name, "beta");
            Assert.Equal((true, user.Name + "/beta"), (beta.IsPrivate.Value, beta.FullName));
            Assert.EndsWith("/" + user.Name + "/beta.git", beta.Links.Clone.Single(l => l.Name == "https").Href);
        }

        [Fact]
        public async Task CurrentUserEmailsAndAUserByName()
        {
            var client = Client();
            var me = await client.UserClient.Get(UA);
            Assert.Equal((user.Name, user.Uuid), (me.Username, me.Uuid.Value));
            Assert.Equal(user.DisplayName, me.DisplayName);
            var email = (await client.UserClient.GetEmails(UA)).Values.Single();
            Assert.Equal((user.Email, true), (email.Email, email.IsPrimary));
            // This user goes straight into the store and is then looked up by name through
            // UsersClient.
            var other = Server.Store.AddUser(user.Name + "-other", "pw");
            Assert.Equal(other.Uuid, (await client.UsersClient.Get(UA, other.Name)).Uuid);

            // A separate client with the wrong password must fail with an ApiException carrying
            // 401.
            var refused = await Assert.ThrowsAsync<ApiException>(() => Client("wrong").UserClient.Get(UA));
            Assert.Equal(HttpStatusCode.Unauthorized, refused.StatusCode);
        }

        [Fact]
        public async Task PullRequestsWithCommentsAndApproval()
        {
            var repo = Server.Store.AddRepo(user.Name, "reviewed");
            Server.Store.AddPullRequest(repo, "Add feature", user.Name, "feature", "main");
            // The HttpClient is built by hand so that IPullRequestApi can be called directly
            // through RestService with the Newtonsoft serializer.
            var http = new HttpClient(new AuthenticatedHttpClientHandler(Auth("secret"))) { BaseAddress = new Uri(Server.Start() + "/2.0") };
            var api = RestService.For<IPullRequestApi>(http, new RefitSettings(new NewtonsoftJsonContentSerializer()));

            var pr = (await api.Get(UA, user.Name, repo.Slug)).Values.Single();
            Assert.Equal(("Add feature", "feature", "main"), (pr.Title, pr.Source.Branch.Name, pr.Destination.Branch.Name));
            await api.SubmitComment(UA, user.Name, repo.Slug, pr.Id, new CommentReply(0, null, new CommentContent("Looks good")));
            Assert.Equal("Looks good", (await api.GetComments(UA, user.Name, repo.Slug, pr.Id.ToString())).Values.Single().Content.Raw);
            Assert.True((await api.Approve(UA, user.Name, repo.Slug, pr.Id.ToString())).Approved);
            // After approval, the pull request's only participant reports Approved.
            Assert.True((await api.Get(UA, user.Name, repo.Slug)).Values.Single().Participants.Single().Approved);
        }

        [Fact]
        public void ARefIsReadWithItsTargetCommit()
        {
            // The cast to BaseCommit shows that the ref's target is read as a commit that carries
            // its message.
            var tag = Newtonsoft.Json.JsonConvert.DeserializeObject<BitbucketRef>("{\"name\":\"v1\",\"type\":\"tag\",\"target\":{\"hash\":\"abc1\",\"message\":\"Release\"}}");
            Assert.Equal(("v1", "abc1", "Release"), (tag.Name, tag.Target.SHA, ((BaseCommit)tag.Target).Message));
        }

        [Fact]
        public async Task OneZeroFollowsAndPrivileges()
        {
            var repo = Server.Store.AddRepo(user.Name, "followed");
            user.Follows.Add(repo.FullName);
            var http = new HttpClient(new AuthenticatedHttpClientHandler(Auth("secret"))) { BaseAddress = new Uri(Server.Start() + "/1.0") };

            var me = new BitbucKit.Net.Refit.Client.OneZero.UserClient(http, UA);
            Assert.Single(await me.GetFollows());
            // The raw follows JSON must contain the followed repository's 1.0 path.
            Assert.Contains($"/1.0/repositories/{repo.FullName}", await RestService.For<BitbucKit.Net.Refit.Client.OneZero.IUserApi>(http).GetFollowsJson(UA));
            Assert.NotNull(await me.GetPrivileges());
            // Privileges are keyed by the repository's full name.
            Assert.Equal("admin", (await new BitbucKit.Net.Refit.Client.OneZero.UsersClient(http, UA).GetPrivileges(user.Name))[repo.FullName].ToString());
        }
    }
}
