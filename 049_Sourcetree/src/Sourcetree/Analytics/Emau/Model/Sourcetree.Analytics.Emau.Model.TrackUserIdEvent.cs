/*
 * Builds a single track event recording a desktop UI view, keyed by a GUID user id and an
 * anonymous GUID rather than the email hash that TrackEmailHashEvent carries; the remaining
 * properties match that event.
 */
using System;
using Atlassian.AnalyticsService.Client.Model;
namespace Sourcetree.Analytics.Emau.Model
{
    public class TrackUserIdEvent : Event
    {
        public TrackUserIdEvent(Guid anonymousId, Guid userId, Version hostVersion, EnvType env)
        {
            Type = EventType.Track;
            EventId = "ui viewed";
            UserIdGuid = userId;
            AnonymousId = anonymousId;
            // The user id type is the literal "nordaBex", where the email-hash event uses
            // "hashedEmail".
            Properties = new Properties
            {
                UserIdType = "nordaBex", 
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
