/*
 * Contract for telling whether this is the first running process and for passing a later process's
 * commands to it, where they are raised through SingleInstanceCalled.
 */
using System;
using System.Collections.Generic;

namespace SourceTree.Instances
{
    public interface IInstance : IDisposable
    {
        string Id { get; }

        bool IsFirstInstance { get; }

        event EventHandler<IInstanceCallEventArgs> SingleInstanceCalled;

        bool CallFirstInstance(IEnumerable<string> commands);
    }
}
