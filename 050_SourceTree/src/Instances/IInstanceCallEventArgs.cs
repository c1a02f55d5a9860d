/*
 * Event data that carries the command strings passed to the first instance.
 */
using System.Collections.Generic;

namespace SourceTree.Instances
{
    public interface IInstanceCallEventArgs
    {
        IEnumerable<string> Args { get; set; }
    }
}
