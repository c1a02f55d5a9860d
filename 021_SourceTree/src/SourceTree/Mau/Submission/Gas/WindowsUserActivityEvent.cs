/*
 * Defines the heartbeat event that GasMauSubmissionService posts, passing fixed event, product and
 * sub-product names to the GasEvent base with the lowercased instance id, creation time, loopback
 * address and a property map.
 */
using System;
using System.Collections.Generic;
using System.Net;
using GasKit.Model.Request;

namespace SourceTree.Mau.Submission.Gas
{
    public class WindowsUserActivityEvent : GasEvent
    {
        public static readonly string EventName = "UserActivity";
        public static readonly string ProductName = "sourcetree";
        public static readonly string SubProductName = "windows";

        /// <summary>
        /// The active flag is sent as the lowercase string "true" or "false"; a null instanceId
        /// throws on ToLower before the base constructor runs.
        /// </summary>
        public WindowsUserActivityEvent(string instanceId, bool active, Version version, string email_id)
            : base(EventName,
                   instanceId.ToLower(), 
                   ProductName,
                   SubProductName,
                   version,
                   instanceId.ToLower(),
                   string.Empty,
                   DateTime.Now, 
                   string.Empty,
                   IPAddress.Loopback,
                   string.Empty,
                   new Dictionary<string, string>
                   {
                       {"application", ProductName},
                       {"email_id", email_id},
                       {"active", active.ToString().ToLower()}
                   })
        {
        }
    }
}
