/*
 * Wraps an ObservableCollection's CollectionChanged event as an Rx observable that yields only the
 * event arguments, dropping the sender.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.Reactive.Linq;
using ReactiveUI;

namespace UnifiReader
{
    /// <summary>
    /// Lets callers subscribe to collection changes as an observable.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        /// <summary>
        /// FromEventPattern attaches a handler only when an observer subscribes and detaches it
        /// when that subscription is disposed, so each subscriber gets its own handler.
        /// </summary>
        public static IObservable<NotifyCollectionChangedEventArgs> ObserveCollectionChanged<T>(this ObservableCollection<T> collection)
        {
            return Observable.FromEventPattern<NotifyCollectionChangedEventHandler, NotifyCollectionChangedEventArgs>(
                h => collection.CollectionChanged += h, h => collection.CollectionChanged -= h).Select(e => e.EventArgs);
        }
    }
}
