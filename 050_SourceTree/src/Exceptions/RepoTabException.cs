/*
 * Plain exception with the three standard constructors; unlike RemoteHostException it does not
 * log.
 */
using System;

namespace SourceTree.Exceptions
{
    public class RepoTabException : Exception
    {
        public RepoTabException()
        {
        }

        public RepoTabException(string message) : base(message)
        {
        }

        public RepoTabException(string message, Exception innerException) : base(message, innerException)
        {
        }
    }
}
