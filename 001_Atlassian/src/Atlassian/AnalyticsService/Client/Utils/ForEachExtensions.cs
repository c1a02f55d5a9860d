/*
 * Runs an action on each item along with its zero-based position.
 */
using System;
using System.Collections.Generic;

namespace Atlassian.AnalyticsService.Client.Utils
{
    public static class ForEachExtensions
    {
        /// <summary>
        /// An empty sequence never calls the handler.
        /// </summary>
        public static void ForEachWithIndex<T>(this IEnumerable<T> enumerable, Action<T, int> handler)
        {
            var idx = 0;
            foreach (var item in enumerable)
                handler(item, idx++);
        }
    }

}
