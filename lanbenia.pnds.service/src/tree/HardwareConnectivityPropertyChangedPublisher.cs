/*
 * Tracks whether hardware connectivity is present by linking this publisher to a holder object.
 * The holder is either this object, when it implements the holder interface, one found by lookup,
 * or one taken from another connectivity. The link lives in one field: attaching subscribes to the
 * holder's PropertyChanged, while detaching or disposing unsubscribes. The holder's
 * IsHardwareConnectivity events are re-raised from this object, and swapping holders raises that
 * notification only when the value flips.
 */
using System;
using System.ComponentModel;
using lanbenia.wpfbase.interfaces;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree
{
    [Serializable]
    public class HardwareConnectivityPropertyChangedPublisher: PropertyChangedPublisher, IHardwareConnectivity
    {
        /// <summary>
        /// Not serialized, so a deserialized instance starts unlinked and relinks on the next
        /// lookup through GetHardwareConnectivity.
        /// </summary>
        [NonSerialized]
        IHardwareConnectivityHolder _hardwareConnectivityHolder;

        public static bool IsHardwareConnectivity(IHardwareConnectivity hardwareConnectivity)
        {
            if (hardwareConnectivity == null)
            {
                return false;
            }

            // Holders answer through their holder-specific check, other connectivities are asked
            // directly, and a null argument counts as not connected.
            var holder = hardwareConnectivity as IHardwareConnectivityHolder;
            if (holder != null)
            {
                return holder.IsHolderHardwareConnectivity();
            }
            return hardwareConnectivity.IsHardwareConnectivity();
        }

        public IHardwareConnectivity GetRealHardwareConnectivity()
        {
            IHardwareConnectivityHolder holder = _hardwareConnectivityHolder;
            if (holder != null)
            {
                return holder;
            }
            // Falls back to lookup without attaching, so no event subscription is made here.
            return LookupHardwareConnectivityHolder();
        }

        public virtual bool IsHardwareConnectivity() => IsHardwareConnectivity(GetHardwareConnectivity());

        public bool EnableHardwareConnectivityNotification(bool enable)
        {
            if (enable)
            {
                // Turning notification on means looking up and attaching a holder; the result
                // reports whether one was found.
                if (GetHardwareConnectivity() == null)
                {
                    return false;
                }
                return true;
            }

            DetachHardwareConnectivityHolder();
            return true;
        }

        public bool LinkToAnotherHardwareConnectivity(IHardwareConnectivity hardwareConnectivity)
        {
            if (hardwareConnectivity == null || hardwareConnectivity == this)
            {
                throw new ArgumentException("No hardware connectivity");
            }

            // Links to whatever the other object resolves to, so several publishers can share one
            // holder; a non-holder result leaves the current link unchanged.
            if (hardwareConnectivity.GetRealHardwareConnectivity() is IHardwareConnectivityHolder holder)
            {
                SetHardwareConnectivityHolder(holder);
                return true;
            }

            return false;
        }

        public override bool Dispose(bool disposing)
        {
            if (Disposed)
            {
                return false;
            }
            if (disposing)
            {
                // Unsubscribes from the holder so its event no longer references this disposed
                // object.
                DetachHardwareConnectivityHolder();
            }
            return base.Dispose(disposing);
        }

        protected virtual IHardwareConnectivity GetHardwareConnectivity(bool lookupAndAttachHolder=true)
        {
            // With no link and lookupAndAttachHolder false, this returns itself only if it is a
            // holder, otherwise null, without changing state.
            if (_hardwareConnectivityHolder == null)
            {
                if (lookupAndAttachHolder)
                {
                    var hardwareConnectivityHolder = LookupHardwareConnectivityHolder();
                    if (hardwareConnectivityHolder != null)
                    {
                        AttachHardwareConnectivityHolder(hardwareConnectivityHolder);
                    }
                    return hardwareConnectivityHolder;
                }
                if (this is IHardwareConnectivityHolder holder)
                {
                    return holder;
                }
            }
            return _hardwareConnectivityHolder;
        }

        protected virtual IHardwareConnectivityHolder LookupHardwareConnectivityHolder()
         => this as IHardwareConnectivityHolder;

        protected IHardwareConnectivityHolder AttachHardwareConnectivityHolder(IHardwareConnectivityHolder hardwareConnectivityHolder)
        {
            IHardwareConnectivityHolder old = _hardwareConnectivityHolder;
            if (old != hardwareConnectivityHolder)
            {
                // An object that is itself a holder may only link to itself or to nothing.
                if (this is IHardwareConnectivityHolder && hardwareConnectivityHolder != null && hardwareConnectivityHolder != this)
                {
                    throw new ArgumentException("");
                }

                // Detaching first removes the handler from the previous holder, so it stops
                // forwarding its changes.
                if (old != null)
                {
                    DetachHardwareConnectivityHolder();
                }
                _hardwareConnectivityHolder = hardwareConnectivityHolder;

                // Self is never subscribed to, which avoids handling its own events.
                if (hardwareConnectivityHolder != null && hardwareConnectivityHolder != this)
                {
                    hardwareConnectivityHolder.PropertyChanged += OnHardwareConnectivityHolderPropertyChanged;
                }
            }
            return old;
        }

        protected IHardwareConnectivityHolder DetachHardwareConnectivityHolder()
        {
            IHardwareConnectivityHolder old = _hardwareConnectivityHolder;
            if (_hardwareConnectivityHolder != null)
            {
                _hardwareConnectivityHolder = null;

                old.PropertyChanged -= OnHardwareConnectivityHolderPropertyChanged;
            }
            return old;
        }

        protected virtual void SetHardwareConnectivityHolder(IHardwareConnectivityHolder hardwareConnectivityHolder)
        {
            IHardwareConnectivityHolder old = AttachHardwareConnectivityHolder(hardwareConnectivityHolder);
            if (old != hardwareConnectivityHolder)
            {
                // Example: an old null counts as false and a new connected holder gives true, so
                // the change is raised once; swapping between two connected holders raises
                // nothing.
                var oldConnectivity = IsHardwareConnectivity(old);
                var newConnectivity = IsHardwareConnectivity(hardwareConnectivityHolder);
                if (newConnectivity != oldConnectivity)
                {
                    HardwareConnectivityChanged(newConnectivity);
                }
            }
        }

        protected virtual void HardwareConnectivityChanged(bool connectivity)
        {
            SynchronousOnPropertyChanged("IsHardwareConnectivity");
        }

        protected virtual void CheckForHardwareConnectivityChanged()
        {
            // Only an external holder is rechecked; if lookup now yields a different one,
            // including null, the link is switched and any flip in connectivity is announced.
            if (_hardwareConnectivityHolder != null && _hardwareConnectivityHolder != this)
            {
                var holder= LookupHardwareConnectivityHolder();
                if (holder != _hardwareConnectivityHolder)
                {
                    SetHardwareConnectivityHolder(holder);
                }
            }
        }

        void OnHardwareConnectivityHolderPropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // The sender check drops events from any object other than the currently linked
            // holder.
            if (_hardwareConnectivityHolder != null && _hardwareConnectivityHolder == sender
                && e.PropertyName == "IsHardwareConnectivity") 
            {
                HardwareConnectivityChanged(_hardwareConnectivityHolder.IsHardwareConnectivity());
            }
        }
    }
}
