using System.Collections.Generic;
using System.Linq;
using System.Threading;
using SourceTree.Instances;
using Xunit;

namespace SourceTree.Tests.Core
{
    public class InstanceTests
    {
        [Fact]
        public void SecondStartPassesItsArgumentsToTheFirst()
        {
            var container = CoreParts.Compose(out _);
            var first = container.GetExportedValue<IInstanceManager>();
            var second = new DefaultInstanceManager(first is DefaultInstanceManager d ? d.ConfigurationManager : null);
            var received = new List<string>();
            var called = new ManualResetEventSlim();
            void Handler(object sender, IInstanceCallEventArgs e)
            {
                received.AddRange(e.Args);
                called.Set();
            }

            try
            {
                Assert.True(first.StartNewInstance);
                first.InitializeInstance(Handler);
                Assert.False(second.StartNewInstance);

                second.ActivateInstance(new[] { InstanceCommands.InstanceOpenRepoCommand, "/repos/one" });

                Assert.True(called.Wait(10000));
                Assert.Equal(new[] { InstanceCommands.InstanceOpenRepoCommand, "/repos/one" }, received.Where(a => a != null));
            }
            finally
            {
                second.DeactivateInstance(Handler);
                first.DeactivateInstance(Handler);
            }
        }
    }
}
