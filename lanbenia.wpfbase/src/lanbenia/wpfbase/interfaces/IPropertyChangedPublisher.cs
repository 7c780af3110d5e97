using System;
using System.ComponentModel;

namespace lanbenia.wpfbase.interfaces
{
    /// <summary>
    /// An object that raises property changed events and can drop its subscribers.
    /// </summary>
    public interface IPropertyChangedPublisher : INotifyPropertyChanged, IDisposable
    {
        /// <summary>
        /// Removes the subscribers of the property changed event.
        /// </summary>
        /// <param name="outsideContextOnly">If true only subscribers outside the object's context are removed.</param>
        void RemoveSubscribers(bool outsideContextOnly);
    }
}
