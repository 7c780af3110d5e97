/*
 * Adds no behaviour to ActualBaseControlsViewModel; its constructor only hands the given module
 * entry to the base class.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.ui;

namespace lanbenia.pnds.viewmodel.modules.monitoring;


public class TextActualValuesControlViewModel : ActualBaseControlsViewModel
{
    #region construction

    public TextActualValuesControlViewModel(ModuleEntry moduleEntry) : base(moduleEntry)
    {
    }

    #endregion
}
