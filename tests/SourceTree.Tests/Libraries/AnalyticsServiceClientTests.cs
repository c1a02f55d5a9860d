using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Atlassian.AnalyticsService.Client;
using Atlassian.AnalyticsService.Client.Model;
using Atlassian.AnalyticsService.Client.Utils;
using HostServer;
using Xunit;

namespace SourceTree.Tests.Libraries
{
    public class AnalyticsServiceClientTests
    {
        [Fact]
        public async Task BatchIsImportedAndARefusedOneComesBackThroughErrorResponseHelper()
        {
            var client = new AnalyticsServiceClient(Server.Start(), "SourceTree-Tests");
            var track = new Event { AnonymousId = Guid.NewGuid(), Type = EventType.Track, Name = "repository cloned", Properties = new Atlassian.AnalyticsService.Client.Model.Properties { Action = "cloned", ActionSubject = "repository" } };

            var response = await client.Post(new Batch { Events = new List<Event> { track }, SentAt = DateTime.UtcNow, Context = new Context() });
            Assert.True(response.Success);
            // Five minutes either side allows for clock differences with the server's timestamp.
            Assert.InRange(response.Timestamp, DateTime.UtcNow.AddMinutes(-5), DateTime.UtcNow.AddMinutes(5));

            // A Screen event with no name, which the server refuses.
            var unnamed = new Event { AnonymousId = Guid.NewGuid(), Type = EventType.Screen };
            // A refused batch throws; ErrorResponseHelper recovers the status and body from the
            // exception.
            var ex = await Assert.ThrowsAnyAsync<Exception>(() => client.Post(new Batch { Events = new List<Event> { unnamed }, SentAt = DateTime.UtcNow, Context = new Context() }));
            var error = ErrorResponseHelper.GetErrorResponse(ex);
            Assert.Equal(400, error.StatusCode);
            Assert.False(error.Response.Success);
            // The key names the event by its index in the batch.
            Assert.Equal(new[] { "batch[0].name" }, error.Response.ValidationErrors.Keys);
        }
    }
}
