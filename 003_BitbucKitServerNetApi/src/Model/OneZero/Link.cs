/*
 * Holds an href and a name, and tries to parse the href as an absolute Uri; on failure the
 * exception is logged at debug level and Uri stays null.
 */
using slf4net;
using System;

namespace BitbucKitServer.Net.Api.Model.OneZero
{
    public class Link
    {
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(Link));

        public Link(string href, string name)
        {
            Href = href;
            Name = name;
            try
            {
                Uri = new Uri(href);
            }
            catch (Exception e)
            {
                Logger.Debug(e, "Unable to create Uri from Href [{0}]", href);
            }
        }

        public string Href { get; }
        public string Name { get; }
        public Uri Uri { get; }
    }
}
