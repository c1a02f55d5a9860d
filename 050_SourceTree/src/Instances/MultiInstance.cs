using System;
using System.Collections.Generic;

namespace SourceTree.Instances
{
    /// <summary>
    /// Used when several copies may run at once: every process is a first instance and nothing is
    /// forwarded.
    /// </summary>
    public class MultiInstance : IInstance
    {
        public string Id { get; } = Guid.NewGuid().ToString();

        public bool IsFirstInstance => true;

        public event EventHandler<IInstanceCallEventArgs> SingleInstanceCalled;

        public bool CallFirstInstance(IEnumerable<string> commands) => false;

        public void Dispose()
        {
        }
    }
}
