/*
 * Adapts a GitLabException to the REST exception wrapper interface by copying its HTTP status code
 * and message once at construction.
 */
using System;
using System.Net;
using GitLabApiClient;
using SourceTree.Exceptions;

namespace Sourcetree.Host.GitLab
{
    public class GitLabExceptionWrapper : IRestApiImplementationExceptionWrapper
    {
        #region Constructor
        public GitLabExceptionWrapper(GitLabException gitLabException)
        {
            InnerException = gitLabException;
            ErrorDetails = string.Empty; //No equivalent of ErrorDetails I can discover
            StatusCode = gitLabException.HttpStatusCode;
            ErrorMessage = gitLabException.Message;
        }
        #endregion

        public string ErrorMessage { get; }
        public string ErrorDetails { get; }
        public HttpStatusCode StatusCode { get; }
        /// <summary>
        /// Never assigned, so it is always null.
        /// </summary>
        public string RemoteDocumentationUrl { get; }
        public Exception InnerException { get; }
        /// <summary>
        /// No remedial command is offered for GitLab errors.
        /// </summary>
        public Tuple<string, Func<bool>> RemedialCommand => null;
    }
}
