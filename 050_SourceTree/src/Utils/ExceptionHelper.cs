using System;
using SourceTree.Exceptions;
using SourceTree.Shared;

namespace SourceTree.Utils
{
    /// <summary>
    /// Text for error dialogs: a remote-host error's own details, advice and fix action; any other
    /// exception gives its message chain.
    /// </summary>
    public static class ExceptionHelper
    {
        public static string GetErrorDetails(this Exception exception)
        {
            if (exception is RemoteHostException remote && !string.IsNullOrWhiteSpace(remote.Details))
                return remote.Details;

            return exception == null ? string.Empty : DebugTools.FullExceptionMessage(exception);
        }

        public static string GetErrorAdvice(Exception exception)
        {
            if (exception is RemoteHostException remote && !string.IsNullOrWhiteSpace(remote.Advice))
                return remote.Advice;

            return exception?.Message ?? string.Empty;
        }

        public static Tuple<string, Func<bool>> GetRemedialCommand(Exception exception)
        {
            return (exception as RemoteHostException)?.RemedialCommand;
        }
    }
}
