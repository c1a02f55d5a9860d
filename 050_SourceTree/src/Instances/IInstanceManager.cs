/*
 * Instance lifecycle contract. Initialize and Deactivate take the same handler type as
 * IInstance.SingleInstanceCalled, and ActivateInstance has an overload that takes commands.
 */
using System;
using System.Collections.Generic;
using SourceTree.Api.Utils;

namespace SourceTree.Instances
{
    [ExperimentalApi]
    public interface IInstanceManager
    {
        string AnonymousId { get; }

        bool StartNewInstance { get; }

        void InitializeInstance(EventHandler<IInstanceCallEventArgs> eventHandler);

        void DeactivateInstance(EventHandler<IInstanceCallEventArgs> eventHandler);

        void ActivateInstance();

        void ActivateInstance(IEnumerable<string> commands);
    }
}
