using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using ReactiveUI;

namespace UnifiReader
{
    /// <summary>
    /// Derives a mirror collection so callers can subscribe to collection changes as an observable.
    /// </summary>
    public static class ObservableCollectionExtensions
    {
        public static IObservable<NotifyCollectionChangedEventArgs> ObserveCollectionChanged<T>(this ObservableCollection<T> collection)
        {
            // The derived collection uses an identity selector, so it mirrors the source item for
            // item.
            var derived = collection.CreateDerivedCollection(x => x);

            ((IReactiveNotifyCollectionItemChanged<T>)derived).ChangeTrackingEnabled = true;

            return derived.Changed;
        }
    }
}
