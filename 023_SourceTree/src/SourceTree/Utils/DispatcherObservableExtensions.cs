using System;
using System.Reactive.Linq;
using System.Windows.Threading;

namespace SourceTree.Utils;

/// <summary>
/// Rx's ObserveOnDispatcher, which System.Reactive ships only for its Windows 10 SDK target.
/// </summary>
public static class DispatcherObservableExtensions
{
    public static IObservable<T> ObserveOnDispatcher<T>(this IObservable<T> source)
    {
        return source.ObserveOn(new DispatcherSynchronizationContext(Dispatcher.CurrentDispatcher));
    }
}
