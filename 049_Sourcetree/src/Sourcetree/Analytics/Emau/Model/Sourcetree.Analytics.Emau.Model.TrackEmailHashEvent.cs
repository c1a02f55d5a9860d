/*
 * Builds a single track event recording that the desktop UI was viewed, identifying the user by an
 * email hash plus an anonymous GUID; GetAasBatch in EMauSubmissionService wraps it in each batch
 * it posts.
 */
using System;
using Atlassian.AnalyticsService.Client.Model;
namespace Sourcetree.Analytics.Emau.Model
{
    public class TrackEmailHashEvent : Event
    {
        public TrackEmailHashEvent(Guid anonymousId, string emailHash, Version hostVersion, EnvType env)
        {
            Type = EventType.Track;
            EventId = "ui viewed";
            // The hash is passed through as given; GetAasBatch supplies UserId here.
            UserIdEmailHash = emailHash;
            AnonymousId = anonymousId;
            Properties = new Properties
            {
                UserIdType = "hashedEmail",
                TenantIdType = "none",
                EventType = "ui",
                Env = env,
                Product = "sourcetree",
                Origin = "desktop",
                Version = hostVersion,
                Source = "ui",
                ActionSubject = "ui",
                Action = "viewed"
            };
        }
    }
}
