/*
 * Holds no state; only an empty constructor over ObservableObject.
 */
using CommunityToolkit.Mvvm.ComponentModel;

namespace lanbenia.pnds.viewmodel.application.shared;

public class WizardWidgetHolderViewModel : ObservableObject
{
    public WizardWidgetHolderViewModel()
    {
    }
}
