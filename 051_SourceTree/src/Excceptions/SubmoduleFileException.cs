/*
 * Exception that carries the repository handler it concerns, built with or without a message.
 */
using SourceTree.Repositories;

using System;

namespace SourceTree.Excceptions
{
    public class SubmoduleFileException : Exception
    {
        /// <summary>
        /// Stored as passed; neither constructor checks it for null.
        /// </summary>
        public IRepoHandler Handler { get; }

        public SubmoduleFileException(IRepoHandler handler)
        {
            Handler = handler;
        }

        public SubmoduleFileException(IRepoHandler handler, string message)
            : base(message)
        {
            Handler = handler;
        }
    }
}
