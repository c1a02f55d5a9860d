/*
 * Composes the core assembly's parts as the program does and replaces two of them. The
 * notifications manager becomes a Dialogs that records each dialog and answers from a queue, and
 * the dispatcher becomes a Fake whose InvokeAsync runs the action inline. Fake is a DispatchProxy
 * that answers named methods and returns defaults for the rest.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using System.Threading.Tasks;
using SourceTree.Configuration;
using SourceTree.Notifications;

namespace SourceTree.Tests.App
{
    /// <summary>
    /// The core assembly's parts composed as the program composes them, with the window layer of
    /// the notifications manager answering from a queue and keeping what it was asked to show.
    /// </summary>
    internal static class AppParts
    {
        public static CompositionContainer Compose(out Dialogs dialogs)
        {
            var container = new CompositionContainer(new AssemblyCatalog(typeof(DefaultConfigurationManager).Assembly));
            // Dialogs is given the configuration manager the catalog itself exports, so it shares
            // its settings with the composed parts.
            dialogs = new Dialogs(container.GetExportedValue<IConfigurationManager>());
            container.ComposeExportedValue<INotificationsManager>(dialogs);
            // InvokeAsync runs the action synchronously and returns a completed task, so
            // dispatched work is done before the call returns. Every other dispatcher member
            // returns a default.
            container.ComposeExportedValue(Fake.Of<Scheduler.IDispatcher>(("InvokeAsync", a => { ((Action)a[0])(); return Task.CompletedTask; })));
            return container;
        }
    }

    internal class Dialogs : NotificationsManagerBase
    {
        public Dialogs(IConfigurationManager configurationManager) : base(configurationManager)
        {
        }

        public List<(string Title, string Message, string Details, string[] Buttons, NotificationIconNames Icon, bool? Box)> Shown { get; } = new();

        public Queue<(int? Button, bool Box)> Answers { get; } = new();

        protected override int? Show(string title, string instruction, string message, string details, string[] buttons, bool commandLinks, NotificationIconNames icon, ref bool? suppressed)
        {
            // Records the box value as it arrived, before the queued answer changes it.
            Shown.Add((title, message, details, buttons, icon, suppressed));
            // With the queue empty, no button is chosen and the box counts as unticked.
            var (button, box) = Answers.Count > 0 ? Answers.Dequeue() : (null, false);
            // The box is written back only when the caller offered one by passing a non-null
            // value.
            if (suppressed.HasValue)
                suppressed = box;
            return button;
        }
    }

    /// <summary>
    /// An object of any interface answering the named methods; the rest return defaults.
    /// </summary>
    public class Fake : DispatchProxy
    {
        private Dictionary<string, Func<object[], object>> _answers;

        public static T Of<T>(params (string Name, Func<object[], object> Answer)[] answers) where T : class
        {
            var fake = Create<T, Fake>();
            ((Fake)(object)fake)._answers = new Dictionary<string, Func<object[], object>>();
            foreach (var (name, answer) in answers)
                ((Fake)(object)fake)._answers[name] = answer;
            return fake;
        }

        protected override object Invoke(MethodInfo targetMethod, object[] args)
        {
            if (_answers.TryGetValue(targetMethod.Name, out var answer))
                return answer(args);
            var type = targetMethod.ReturnType;
            // Value types get their zero value; reference types and void get null.
            return type.IsValueType && type != typeof(void) ? Activator.CreateInstance(type) : null;
        }
    }
}
