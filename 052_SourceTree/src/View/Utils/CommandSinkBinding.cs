/*
 * Attaches one command binding for each public static RoutedCommand field of RoutedCommands to an
 * element, and each binding forwards CanExecute and Executed to the ICommandSink set on that
 * element. Setting the attached property first removes earlier sink bindings and then adds new
 * ones if the value is a sink, so changing or clearing the sink leaves no duplicates or stale
 * routes. The command list is read by reflection once, when the class is first used.
 */
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Input;
using SourceTree.ViewModel;
using SourceTree.ViewModel.Utils;

namespace SourceTree.View.Utils
{
    /// <summary>
    /// Routes the repository window's commands (RoutedCommands) raised inside an element to a view
    /// model that answers them: bind CommandSinkBinding.CommandSink to it.
    /// </summary>
    public static class CommandSinkBinding
    {
        public static readonly DependencyProperty CommandSinkProperty = DependencyProperty.RegisterAttached(
            "CommandSink", typeof(ICommandSink), typeof(CommandSinkBinding), new PropertyMetadata(null, CommandSinkChanged));

        /// <summary>
        /// Only fields whose value is a RoutedCommand are kept; other public static fields are
        /// skipped.
        /// </summary>
        private static readonly RoutedCommand[] Commands = typeof(RoutedCommands).GetFields(BindingFlags.Public | BindingFlags.Static)
            .Select(f => f.GetValue(null)).OfType<RoutedCommand>().ToArray();

        public static ICommandSink GetCommandSink(UIElement element) => (ICommandSink)element.GetValue(CommandSinkProperty);

        public static void SetCommandSink(UIElement element, ICommandSink value) => element.SetValue(CommandSinkProperty, value);

        private static void CommandSinkChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (!(d is UIElement element))
                return;
            // ToList copies the matches first, because the collection cannot change while it is
            // enumerated; only SinkBinding entries are removed and other bindings stay.
            foreach (var old in element.CommandBindings.OfType<SinkBinding>().ToList())
                element.CommandBindings.Remove(old);
            if (e.NewValue is ICommandSink sink)
            {
                foreach (var command in Commands)
                    element.CommandBindings.Add(new SinkBinding(command, sink));
            }
        }

        private class SinkBinding : CommandBinding
        {
            public SinkBinding(ICommand command, ICommandSink sink) : base(command)
            {
                CanExecute += (s, e) =>
                {
                    e.CanExecute = sink.CanExecuteCommand(e.Command, e.Parameter, out bool handled);
                    e.Handled = handled;
                };
                Executed += (s, e) =>
                {
                    sink.ExecuteCommand(e.Command, e.Parameter, out bool handled);
                    e.Handled = handled;
                };
            }
        }
    }
}
