/*
 * Base exception for remote-host failures that carries optional Details, Advice and a
 * RemedialCommand next to the message. Every constructor logs the message at error level as soon
 * as the object is built, so an instance is logged even if it is never thrown. Details and Advice
 * are null unless the chosen overload takes them. RemedialCommand is set only by the two overloads
 * that receive one.
 */
using System;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;

namespace SourceTree.Exceptions
{
    public class RemoteHostException : Exception
    {
        /// <summary>
        /// One static logger shared by this class and all its subclasses.
        /// </summary>
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(RemoteHostException));

        /// <summary>
        /// The message is passed as the log template with this exception as its argument.
        /// </summary>
        public RemoteHostException(string message) : base(message)
        {
            Logger.LogError(message, this);
            Details = null;
            Advice = null;
        }

        public RemoteHostException(string message, Exception inner) : base(message, inner)
        {
            Logger.LogError(message, this);
            Details = null;
            Advice = null;
        }

        public RemoteHostException(string message, string details, Exception inner) : base(message, inner)
        {
            Logger.LogError(message, this);
            Details = details;
            Advice = null;
        }

        public RemoteHostException(string message, string details) : base(message)
        {
            Logger.LogError(message, this);
            Details = details;
            Advice = null;
        }

        public RemoteHostException(string message, string details, string advice) : base(message)
        {
            Logger.LogError(message, this);
            Details = details;
            Advice = advice;
        }

        /// <summary>
        /// RemedialCommand is assigned only here and in the next overload; elsewhere it stays null.
        /// </summary>
        public RemoteHostException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand) : base(message)
        {
            Logger.LogError(message, this);
            Details = details;
            Advice = advice;
            RemedialCommand = remedialCommand;
        }

        public RemoteHostException(string message, string details, string advice,
            Tuple<string, Func<bool>> remedialCommand, Exception inner) : base(message, inner)
        {
            Logger.LogError(message, this);
            Details = details;
            Advice = advice;
            RemedialCommand = remedialCommand;
        }

        public string Details { get; }

        public string Advice { get; }

        public Tuple<string, Func<bool>> RemedialCommand { get; }
    }
}
