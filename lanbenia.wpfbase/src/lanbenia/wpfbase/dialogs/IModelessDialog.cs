using System.ComponentModel;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// A dialog shown without blocking its owner.
    /// </summary>
    public interface IModelessDialog : IBaseDialog
    {
        event CancelEventHandler Closing;

        void Show();
    }
}
