/*
 * Common view of an implementation-specific REST error: message, details, HTTP status,
 * documentation link, source exception and an optional (string, Func<bool>) remedial command.
 */
using System;
using System.Net;

namespace SourceTree.Exceptions
{
    public interface IRestApiImplementationExceptionWrapper
    {
        string ErrorMessage { get; }

        string ErrorDetails { get; }

        HttpStatusCode StatusCode { get; }

        string RemoteDocumentationUrl { get; }

        Exception InnerException { get; }

        Tuple<string, Func<bool>> RemedialCommand { get; }
    }
}
