/*
 * Adapts a Refit ApiException to IRestApiImplementationExceptionWrapper. It keeps the exception
 * and its status and derives ErrorMessage from the response body. The body is first read as JSON
 * holding an errors array. If that throws, the body is treated as HTML and reduced to visible text
 * by ConvertHtmlToText, ConvertTo and ConvertContentTo, which recurse over the tree into one
 * StringWriter. ErrorDetails, RemoteDocumentationUrl and RemedialCommand are always null.
 */
using System;
using System.IO;
using System.Net;

using HtmlAgilityPack;

using Newtonsoft.Json;

using Refit;

using SourceTree.Exceptions;
using SourceTree.Logging;

using Microsoft.Extensions.Logging;

#nullable enable
#pragma warning disable CS8618, CS8625
#pragma warning disable CS8602

namespace SourceTree.Host.Bitbucket.Server
{
    public class RefitApiExceptionWrapper : IRestApiImplementationExceptionWrapper
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RefitApiExceptionWrapper));

        public RefitApiExceptionWrapper(ApiException apiException)
        {
            InnerException = apiException;
            StatusCode = apiException.StatusCode;
            var content = apiException.Content;
            // With an empty or whitespace body nothing else is set, so ErrorMessage stays null.
            if (string.IsNullOrWhiteSpace(content))
            {
                return;
            }

            ErrorDetails = null;
            RemoteDocumentationUrl = null;

            try
            {
                // Non-JSON content, a JSON array or a missing errors key all throw inside this
                // try. Such bodies then fall through to the HTML conversion.
                dynamic bbsResponse = JsonConvert.DeserializeObject(content);
                foreach (var errorRoot in bbsResponse["errors"])
                {
                    // Each message overwrites the previous one. With errors A and B, ErrorMessage
                    // ends as B followed by a newline.
                    if (errorRoot.message != null)
                    {
                        ErrorMessage = errorRoot.message.ToString() + System.Environment.NewLine;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogDebug(ex, "Unable to parse response as Bitbucket Server error JSON");
                // Plain text with no tags also works here, since it becomes a single text node
                // under the document.
                ErrorMessage = ConvertHtmlToText(content);
            }
        }

        public string? ErrorMessage { get; }

        public string? ErrorDetails { get; }

        public HttpStatusCode StatusCode { get; }

        public string? RemoteDocumentationUrl { get; }

        public Exception? InnerException { get; }

        public Tuple<string, Func<bool>>? RemedialCommand => null;

        /// <summary>
        /// Parsing is lenient. For example, "&lt;p&gt;Not found&lt;/p&gt;" becomes "\r\nNot found".
        /// </summary>
        private string ConvertHtmlToText(string html)
        {
            var doc = new HtmlDocument();
            doc.LoadHtml(html);
            var sw = new StringWriter();
            ConvertTo(doc.DocumentNode, sw);
            sw.Flush();
            return sw.ToString();
        }

        private void ConvertContentTo(HtmlNode? node,
            TextWriter outText)
        {
            foreach (var subNode in node.ChildNodes)
            {
                ConvertTo(subNode, outText);
            }
        }

        private void ConvertTo(HtmlNode? node,
            TextWriter outText)
        {
            switch (node.NodeType)
            {
                case HtmlNodeType.Comment:
                    break;
                case HtmlNodeType.Document:
                    ConvertContentTo(node, outText);
                    break;
                case HtmlNodeType.Text:
                    // Text inside script or style elements is code rather than visible text, so it
                    // is dropped.
                    var textNode = node.ParentNode.Name;
                    if (textNode == "script" || textNode == "style")
                        return;
                    var text = ((HtmlTextNode)node).Text;
                    // Text that the parser records for overlapping closing tags is skipped.
                    if (HtmlNode.IsOverlappedClosingElement(text))
                        return;
                    // Whitespace-only text, such as indentation between tags, is skipped. Kept
                    // text is written untrimmed, with entities such as &amp; decoded.
                    if (text.Trim().Length > 0)
                    {
                        outText.Write(HtmlEntity.DeEntitize(text));
                    }
                    break;
                case HtmlNodeType.Element:
                    switch (node.Name)
                    {
                        // Only p adds a line break, written before its content. Elements like br,
                        // which have no children, contribute nothing.
                        case "p":
                            outText.Write("\r\n");
                            break;
                    }
                    if (node.HasChildNodes)
                    {
                        ConvertContentTo(node, outText);
                    }
                    break;
            }
        }
    }
}
