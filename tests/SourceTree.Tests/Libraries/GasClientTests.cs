using System;
using System.Net.Http;
using System.Threading.Tasks;
using GasKit;
using GasKit.Model.Request;
using HostServer;
using Xunit;

namespace SourceTree.Tests.Libraries
{
    public class GasClientTests
    {
        [Fact]
        public async Task HealthCheckOneEventAndABatch()
        {
            var client = new GasClient(new HttpClient { BaseAddress = new Uri(Server.Start()) });
            GasEvent Event(string name) => new GasEvent(name, "localhost", "sourcetree", "user-hash", DateTime.UtcNow);

            Assert.Contains("OK", await client.HealthCheck.Get("SourceTree-Tests"));
            Assert.StartsWith("Processed 1 event", (await client.Event.Post("SourceTree-Tests", Event("mau"))).ResponseMessage);
            var status = await client.Events.PostCollection("SourceTree-Tests", new GasEventsCollection(new[] { Event("opened"), Event("closed") }));
            Assert.Equal((2, 0), (status.Processed, status.Skipped));
        }
    }
}
