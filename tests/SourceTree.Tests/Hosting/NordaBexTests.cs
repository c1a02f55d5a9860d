using System;
using System.Net;
using System.Threading.Tasks;
using SourceTree.Api.Host;
using SourceTree.Api.Host.Identity;
using SourceTree.Host.Nordabex;
using SourceTree.Localisation;
using Xunit;

namespace SourceTree.Tests.Hosting
{
    [Collection("Hosting")]
    public class NordaBexTests
    {
        private readonly HostingFixture _f;

        public NordaBexTests(HostingFixture f)
        {
            _f = f;
        }

        [Fact]
        public async Task TheIdentityHostComposesAndAnswersThatItsCallsAreNotYetImplemented()
        {
            var hosts = _f.Exports.GetExportedValue<IHostManager>();
            var host = hosts.GetHost<IIdentityHost>(Labels.HostNordaBexName);
            // One host instance answers under both interfaces.
            Assert.Same(host, hosts.GetHost<ISingleInstanceHost>(Labels.HostNordaBexName));
            Assert.Contains(_f.Exports.GetExportedValues<ISingleInstanceHost>(), h => h is NordaBexHost);

            // With a null account, both calls return NotImplemented results rather than throwing;
            // CreateInstance, by contrast, throws.
            var login = await host.CheckLogin(null, "secret");
            var details = await host.GetCurrentUserDetails(null);
            Assert.Equal((false, HttpStatusCode.NotImplemented, "not yet implemented"), (login.Success, login.HttpStatusCode, login.Message));
            Assert.Equal((false, HttpStatusCode.NotImplemented, "not yet implemented"), (details.Success, details.HttpStatusCode, details.Message));
            Assert.Throws<NotImplementedException>(() => host.CreateInstance(_f.Url));
        }
    }
}
