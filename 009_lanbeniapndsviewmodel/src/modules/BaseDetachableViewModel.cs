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
    }
}
