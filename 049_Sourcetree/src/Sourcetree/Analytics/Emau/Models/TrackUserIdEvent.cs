/*
 * Builds the one analytics track event that the submission service sends: a "ui viewed" event
 * carrying the instance's anonymous GUID, the user id, host version and environment, with every
 * other property set to a fixed value.
 */
using System;
using Atlassian.AnalyticsService.Client.Model;

namespace SourceTree.Analytics.Emau.Models
{
    public class TrackUserIdEvent : Event
    {
        public TrackUserIdEvent(Guid anonymousId, Guid? userId, Version hostVersion, EnvType env)
        {
            Type = EventType.Track;
            EventId = "ui viewed";
            // A null userId becomes default(Guid) rather than being left out of the event.
            UserId = userId.GetValueOrDefault();
            AnonymousId = anonymousId; // Instance GUID
            Properties = new Atlassian.AnalyticsService.Client.Model.Properties
            {
                UserIdType = "UUID", // UUID
                TenantIdType = "none", // none
                EventType = "ui", // ui
                Env = env, // prod/dev
                Product = "sourcetree", // sourcetree
                Origin = "desktop", // origin
                Version = hostVersion, // version
                Source = "ui", // ui
                ActionSubject = "ui", // ui
                Action = "viewed", // viewed
            };
        }
    }
}
