using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace lanbenia.wpfbase.utils
{
    /// <summary>
    /// A read-only view of an <see cref="ObservableCollection{T}"/> whose change events can be
    /// subscribed to directly; <see cref="ReadOnlyObservableCollection{T}"/> keeps them protected.
    /// </summary>
    public class ReadOnlyObservableCollectionWithEvents<T> : ReadOnlyObservableCollection<T>
    {
        public ReadOnlyObservableCollectionWithEvents(ObservableCollection<T> list) : base(list)
        {
        }

        /// <summary>
        /// Raised when the wrapped collection changes.
        /// </summary>
        public new event NotifyCollectionChangedEventHandler CollectionChanged
        {
            add => base.CollectionChanged += value;
            remove => base.CollectionChanged -= value;
        }
    }
}
