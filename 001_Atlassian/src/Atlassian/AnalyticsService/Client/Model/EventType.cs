/*
 * Event kinds written by StringEnumConverter; only SegmentEvent keeps its capitalized name in
 * JSON.
 */
using System.Runtime.Serialization;

namespace Atlassian.AnalyticsService.Client.Model
{
    public enum EventType
    {
        [EnumMember(Value = "SegmentEvent")] SegmentEvent,
        [EnumMember(Value = "identify")] Identify,
        [EnumMember(Value = "page")] Page,
        [EnumMember(Value = "screen")] Screen,
        [EnumMember(Value = "track")] Track
    }
}
