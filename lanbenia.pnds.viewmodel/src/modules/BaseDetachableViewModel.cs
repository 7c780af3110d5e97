using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.modules
{
    /// <summary>
    /// Sets IsActive at construction; Detach only calls the deactivation hook.
    /// </summary>
    public abstract class BaseDetachableViewModel : ObservableRecipient, IDetachable
    {
        protected BaseDetachableViewModel()
        {
            IsActive = true;
        }

        public virtual void Detach()
        {
            OnDeactivated();
        }

        /// <summary>
        /// Called when the window showing this view model closes; a view model that can be shown in
        /// a separate window resets its tab state here.
        /// </summary>
        public virtual void HandleWindowClosing()
        {
        }
    }
}
