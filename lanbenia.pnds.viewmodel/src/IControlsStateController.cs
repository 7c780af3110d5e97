/*
 * Receives a sender and its property-change arguments, and sets which controls are enabled or
 * disabled in response.
 */
using System.ComponentModel;

namespace lanbenia.pnds.viewmodel
{
    public interface IControlsStateController
    {
        void SetEnableDisableControlsState(
            object sender,
            PropertyChangedEventArgs e);
    }
}
