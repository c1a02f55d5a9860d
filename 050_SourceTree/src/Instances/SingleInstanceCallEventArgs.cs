/*
 * Concrete IInstanceCallEventArgs that SingleInstance builds from the lines read off the pipe.
 * Args is null after the parameterless constructor and can be replaced through its setter.
 */
using System;
using System.Collections.Generic;
using Microsoft.Extensions.Logging;
using SourceTree.Logging;

namespace SourceTree.Instances
{
    internal class SingleInstanceCallEventArgs : EventArgs, IInstanceCallEventArgs
    {
        private static readonly ILogger Logger = ApplicationLogging.GetLogger(typeof(SingleInstanceCallEventArgs));

        public SingleInstanceCallEventArgs()
        {
        }

        public SingleInstanceCallEventArgs(IEnumerable<string> args)
        {
            Args = args;
        }

        public IEnumerable<string> Args { get; set; }
    }
}
