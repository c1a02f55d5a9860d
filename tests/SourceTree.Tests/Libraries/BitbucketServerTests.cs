using System;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using BitbucKitServer.Net.Api.Model.OneZero;
using BitbucKitServer.Net.Refit;
using HostServer;
using NuGet;
using Xunit;

namespace SourceTree.Tests.Libraries
{
    public class BitbucketServerTests
    {
        private const string UA = "SourceTree-Tests";
        private readonly HostServer.User user = Server.Store.AddUser("server" + Guid.NewGuid().ToString("N").Substring(0, 8), "secret");
        private readonly BitbucketOneZeroClient client;

        public BitbucketServerTests()
        {
            client = new BitbucketOneZeroClient(Server.Start() + "/rest/api/1.0",
                () => Task.FromResult(Tuple.Create("Basic", Convert.ToBase64String(Encoding.UTF8.GetBytes(user.Name + ":secret")))));
        }

        [Fact]
        public async Task ApplicationPropertiesProjectsAndAUser()
        {
            var key = "P" + user.Name.Substring(6).ToUpperInvariant();
            Server.Store.AddGroup(key, "Project " + key, user.Name);

            var properties = await client.ApplicationPropertiesClient.Get(UA);
            Assert.Equal((SemanticVersion.Parse("7.21.0"), 2022), (properties.Version, properties.BuildDate.Year));
            Assert.Contains((await client.ProjectsClient.Get(UA, 1000, 0)).Values, p => p.Key == key && p.Name == "Project " + key);
            var me = await client.UsersClient.GetUser(UA, user.Name);
            Assert.Equal((user.Id, user.Email, user.DisplayName), (me.Id, me.EmailAddress, me.DisplayName));
        }

        [Fact]
        public async Task RepositoriesAreCreatedInAProjectAndAUsersSpaceThenListed()
        {
            var key = "Q" + user.Name.Substring(6).ToUpperInvariant();
            Server.Store.AddGroup(key, "Project " + key, user.Name);

            foreach (var name in new[] { "one", "two" })
            {
                var created = await client.ProjectsClient.PostRepository(UA, key, new Repository(name: name, isPublic: false, description: "test"));
                Assert.Equal((name, key), (created.Slug, created.Project.Key));
                Assert.NotNull(created.Id);
            }
            var personal = await client.UsersClient.PostRepository(UA, user.Name, new Repository(name: "Mine", isPublic: false, description: ""));
            Assert.Equal(("mine", true), (personal.Slug, personal.Project.IsPersonal.Value));

            var page = await client.ReposClient.GetRepositories(UA, "", "Project " + key, "REPO_READ", "", 1, 0);
            Assert.Equal(("one", false), (page.Values.Single().Name, page.IsLastPage.Value));
            page = await client.ReposClient.GetRepositories(UA, "", "Project " + key, "REPO_READ", "", 1, 1);
            Assert.Equal(("two", true), (page.Values.Single().Name, page.IsLastPage.Value));
            Assert.Equal("Mine", (await client.ReposClient.GetRepositories(UA, "mi", "~" + user.Name, "REPO_READ", "", 30, 0)).Values.Single().Name);
            Assert.Equal(2, (await client.ProjectsClient.GetRepositories(UA, key, 30, 0)).Values.Count());
        }
    }
}
