using Serilog;
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using lanbenia.wpfbase.interfaces;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// Implementation of the property changed publisher functionality.
    /// </summary>
    [Serializable]
    public class PropertyChangedPublisher : IPropertyChangedPublisher
    {
        /// <summary>
        /// Marked NonSerialized, so a deserialized instance starts undisposed and with no
        /// subscribers.
        /// </summary>
        [NonSerialized]
        bool _disposed;

        [NonSerialized]
        PropertyChangedEventHandler _propertyChangedEventHandler;

        /// <summary>
        /// Protected, so only derived classes create instances.
        /// </summary>
        protected PropertyChangedPublisher()
        {
        }

        /// <summary>
        /// The destructor ensures that even without a call to Dispose, the object is disposed.
        /// </summary>
        ~PropertyChangedPublisher()
        {
            // From the finalizer the object is only marked disposed. Subscribers are left alone
            // because other managed objects may already have been finalized.
            Dispose(false);
        }

        /// <summary>
        /// Returns true if this object has been disposed.
        /// </summary>
        public bool Disposed => _disposed;

        /// <summary>
        /// Property changed event.
        /// </summary>
        public event PropertyChangedEventHandler PropertyChanged
        {
            // Explicit accessors keep the handlers in a field this class controls, so
            // RemoveSubscribers can prune or reset it directly.
            add => _propertyChangedEventHandler += value;
            remove => _propertyChangedEventHandler -= value;
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Removes all subscribers from a property changed event.
        /// </summary>
        /// <param name="outsideContextOnly">If true only subscribers outside the current context will be removed.</param>
        public virtual void RemoveSubscribers(bool outsideContextOnly)
        {
            if (_propertyChangedEventHandler == null)
            {
                return;
            }

            MulticastDelegate multicastDelegate = _propertyChangedEventHandler;
            // The context list is built only for selective removal. Null leads to a full clear.
            IList<object> contextObj = outsideContextOnly ? CreateListOfContextObjects() : null;

            // List of context objects found, handlers of this context won't be removed.
            if (contextObj != null && contextObj.Count > 0)
            {
                foreach (Delegate eventItem in multicastDelegate.GetInvocationList())
                {
                    object target = eventItem.Target;

                    // Handlers without a target (static methods) are always kept, as are handlers
                    // whose target is a context object. By default only this instance counts as
                    // context.
                    if (target != null && contextObj.IndexOf(target) < 0)
                    {
                        // Removing through the event during the loop is fine because
                        // GetInvocationList returned a copy.
                        PropertyChanged -= eventItem as PropertyChangedEventHandler;
                    }
                }
            }

            // Remove everything
            else
            {
                // Also reached when outsideContextOnly is true but the context list is empty.
                _propertyChangedEventHandler = null;
            }
        }

        /// <summary>
        /// Creates a list of context related objects.
        /// </summary>
        /// <returns>List of objects related to the context of this objects. Results, properties, lists of results, etc.</returns>
        public virtual IList<object> CreateListOfContextObjects()
        {
            // Override to add related objects whose handlers must survive RemoveSubscribers(true).
            return new List<object>() { this };
        }

        /// <summary>
        /// Run the asynchronous OnPropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Changed Property. This should always be set to the name of the property that changes.</param>
        public virtual void OnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            // Handlers run at once on the calling thread, whatever thread that is.
            if (_propertyChangedEventHandler != null)
            {
                PropertyChangedEventArgs eventArgs = new PropertyChangedEventArgs(propertyName);
                _propertyChangedEventHandler(this, eventArgs);
            }
        }

        /// <summary>
        /// Run the synchronous OnPropertyChanged event.
        /// </summary>
        /// <param name="propertyName">Changed Property. This should always be set to the name of the property that changes.</param>
        public void SynchronousOnPropertyChanged([CallerMemberName] string propertyName = null)
        {
            if (_propertyChangedEventHandler != null)
            {
                // Without a WPF application or dispatcher, no notification is raised at all.
                Dispatcher appDispatcher = Application.Current?.Dispatcher;

                if (appDispatcher != null)
                {
                    PropertyChangedEventArgs eventArgs = new PropertyChangedEventArgs(propertyName);

                    if (appDispatcher.CheckAccess())
                    {
                        _propertyChangedEventHandler(this, eventArgs);
                    }
                    else
                    {
                        MulticastDelegate run = _propertyChangedEventHandler;
                        // Off the UI thread the call is queued and returns before the handlers
                        // run. The delegate is captured now, so later subscription changes do not
                        // affect this call.
                        appDispatcher.BeginInvoke(run, this, eventArgs);
                    }
                }
            }
        }

        public virtual bool Dispose(bool disposing)
        {
            // Only the first call does any work. Later calls return false so overrides can skip
            // their own cleanup.
            if (_disposed)
            {
                return false;
            }

            if (disposing)
            {
                RemoveSubscribers(false);
            }

            _disposed = true;

            return true;
        }

        /// <summary>
        /// If the value equals the field by the default comparer, the method returns false and
        /// raises nothing. A flag other than the three named below only stores the value.
        /// </summary>
        protected bool SetProperty<T>(ref T field, T newValue = default, SetPropertyFlag setPropertyFlag = SetPropertyFlag.OnPropertyChanged, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, newValue))
            {
                return false;
            }

            field = newValue;

            switch (setPropertyFlag)
            {
                case SetPropertyFlag.OnPropertyChanged:
                    OnPropertyChanged(propertyName);
                    break;

                case SetPropertyFlag.SynchronousOnPropertyChanged:
                    SynchronousOnPropertyChanged(propertyName);
                    break;

                case SetPropertyFlag.RaiseEventWithNullArgument:
                    OnPropertyChanged(null);
                    break;

                default:
                    break;
            }

            return true;
        }

        /// <summary>
        /// Tests if the current context is the main thread (egal ob UI process current thread, im that case it returns true).
        /// </summary>
        /// <returns>True if the current context is the main thread.</returns>
        public static bool IsMainThreadContext()
        {
            Dispatcher appDispatcher = Application.Current?.Dispatcher;
            // False when there is no application or no dispatcher.
            return appDispatcher?.CheckAccess() == true;
        }

        /// <summary>
        /// Removes all property changed event subscribers.
        /// </summary>
        /// <param name="publisher">Publisher object.</param>
        /// <param name="publishingEventName">Name of the publishing event.</param>
        public static void RemoveSubscribers(object publisher, string publishingEventName)
        {
            if (publisher == null)
            {
                return;
            }

            // Clears the backing delegate field by reflection. This works only where the event's
            // field carries the event's name.
            FieldInfo field = GetEventFieldInfo(publisher.GetType(), publishingEventName);
            if (field != null && field.GetValue(publisher) != null)
            {
                field.SetValue(publisher, null);
            }
        }

        /// <summary>
        /// Removes all property changed subscribers, because this event is no longer requested.
        /// </summary>
        /// <param name="publisher">Publisher object.</param>
        public static void RemoveSubscribers(object publisher)
        {
            if (publisher != null)
            {
                // RemoveSubscribers property changed publishers (like WPF elements, etc.)
                if (publisher is INotifyPropertyChanged propChanged)
                {
                    RemovePropertyChangedSubscribers(propChanged);
                }

                // RemoveSubscribers collection changed publishers (like WPF ListViews, TreeViews, etc.)
                if (publisher is INotifyCollectionChanged changed)
                {
                    RemoveCollectionChangedSubscribers(changed);
                }
            }
        }

        /// <summary>
        /// Removes all property changed subscribers, because this event is no longer requested.
        /// </summary>
        /// <param name="publisher">Publisher object.</param>
        public static void RemovePropertyChangedSubscribers(object publisher)
        {
            if (publisher != null)
            {
                RemoveSubscribers(publisher, "PropertyChanged");
            }
        }

        /// <summary>
        /// Removes all collection changed subscribers, because this event is no longer requested.
        /// </summary>
        /// <param name="publisher">Publisher object.</param>
        public static void RemoveCollectionChangedSubscribers(object publisher)
        {
            if (publisher != null)
            {
                RemoveSubscribers(publisher, "CollectionChanged");
            }
        }

        public static FieldInfo GetEventFieldInfo(Type type, string eventName)
        {
            FieldInfo ret = null;

            while (type != null)
            {
                // NonPublic | Instance does not return private fields declared on base types, so
                // the loop walks up the hierarchy.
                FieldInfo ei = type.GetField(eventName, BindingFlags.NonPublic | BindingFlags.Instance);

                if (ei != null)
                {
                    Type t = ei.FieldType;

                    if ((t == typeof(MulticastDelegate)) || t.IsSubclassOf(typeof(MulticastDelegate)))
                    {
                        ret = ei;
                    }

                    // The search stops at the first type with a field of that name. If that field
                    // is not a delegate, null is returned even when a base type has a matching
                    // delegate field.
                    break;
                }

                type = type.BaseType;
            }

            return ret;
        }
    }
}
