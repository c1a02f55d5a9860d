using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using SourceTree.Configuration;
using SourceTree.Notifications;

namespace SourceTree.Tests.Core
{
    /// <summary>
    /// Composes the core assembly's MEF parts, with a notifications manager that records what it
    /// was asked to show (the real one is WPF).
    /// </summary>
    internal static class CoreParts
    {
        public static CompositionContainer Compose(out List<string> notifications)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(DefaultConfigurationManager).Assembly));
            var recorder = DispatchProxy.Create<INotificationsManager, RecordingProxy>();
            notifications = ((RecordingProxy)(object)recorder).Calls;
            container.ComposeExportedValue(recorder);
            return container;
        }

        public class RecordingProxy : DispatchProxy
        {
            public List<string> Calls { get; } = new List<string>();

            protected override object Invoke(MethodInfo method, object[] args)
            {
                Calls.Add(method.Name);
                var type = method.ReturnType;
                return type != typeof(void) && type.IsValueType ? System.Activator.CreateInstance(type) : null;
            }
        }
    }
}
