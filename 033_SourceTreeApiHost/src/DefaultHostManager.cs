/*
 * Gathers every IHost export through MEF and answers lookups over them by type and display name.
 * It is exported both unnamed and under the contract name "default".
 */
using SourceTree.Utils;
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;

namespace SourceTree.Api.Host
{
    [Export(typeof(IHostManager)), Export("default", typeof(IHostManager))]
    public class DefaultHostManager : IHostManager
    {
        [ImportingConstructor]
        public DefaultHostManager([ImportMany]IEnumerable<IHost> hosts)
        {
            Require.ArgumentNotNull(() => hosts);
            this.Hosts = hosts;
        }

        public IEnumerable<IHost> Hosts { get; }

        public T GetHost<T>(string name) where T : IHost
        {
            // DisplayName must match exactly, case included; the first match in import order wins,
            // else default(T).
            return Hosts.OfType<T>().EmptyIfNull().FirstOrDefault(h => h.DisplayName.Equals(name));
        }

        public IEnumerable<T> GetHosts<T>() where T : IHost
        {
            return Hosts.OfType<T>().EmptyIfNull();
        }
    }
}
