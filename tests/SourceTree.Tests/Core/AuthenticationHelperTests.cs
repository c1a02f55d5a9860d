using System;
using SourceTree.Shared;
using Xunit;

namespace SourceTree.Tests.Core
{
    public class AuthenticationHelperTests
    {
        [Theory]
        [InlineData("https://bob@bitbucket.org/team/repo.git", "bitbucket.org", "bob")]
        [InlineData("https://bob:secret@bitbucket.org/team/repo.git", "bitbucket.org", "bob")]
        [InlineData("ssh://git@example.com:7999/proj/repo.git", "example.com:7999", "git")]
        [InlineData("git@github.com:owner/repo.git", "github.com", "git")]
        public void UserAndHostComeFromTheUrl(string url, string host, string user)
        {
            Assert.Equal(host, AuthenticationHelper.GetHostnameFromUri(url));
            Assert.Equal(user, AuthenticationHelper.GetUsernameFromUri(url));
        }

        [Fact]
        public void UrlWithoutUserGivesTheHostsSavedDefaultUser()
        {
            var host = Guid.NewGuid().ToString("N") + ".example.org";
            Assert.Null(AuthenticationHelper.GetUsernameFromUri($"https://{host}/repo.git"));

            AuthenticationHelper.SaveDefaultUserForHost(host, "carol");
            try
            {
                Assert.Equal("carol", AuthenticationHelper.GetUsernameFromUri($"https://{host}/repo.git"));
                Assert.Equal("carol", AuthenticationHelper.GetUsernameFromUri($"https://{host}:8443/repo.git"));
            }
            finally
            {
                AuthenticationHelper.DeleteDefaultUserForHost(host);
            }

            Assert.Null(AuthenticationHelper.GetUsernameFromUri($"https://{host}/repo.git"));
        }
    }
}
