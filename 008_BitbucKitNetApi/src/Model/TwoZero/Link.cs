using Newtonsoft.Json;
using slf4net;
using System;

namespace BitbucKit.Net.Api.Model.TwoZero
{
    /// <summary>
    /// All Linkable objects will contain Links object -- doesn't have to be top level
    /// </summary>
    public class Link
    {
        public Link(string href, string name)
        {
            Href = href;
            Name = name;
            Uri uri;
            // RelativeOrAbsolute accepts relative hrefs too. When parsing fails, Uri stays null
            // while Href keeps the raw text.
            if (Uri.TryCreate(href, UriKind.RelativeOrAbsolute, out uri))
            {
                Uri = uri;
                return;
            }
            // The failure is only logged at debug level; callers must check Uri for null.
            Logger.Debug("Unable to create Uri from Href [{0}]", href);
        }
        
        public string Href { get; }
        public string Name { get; }
        public Uri Uri { get; }
        private static readonly ILogger Logger = LoggerFactory.GetLogger(typeof(Link));
    }
}
