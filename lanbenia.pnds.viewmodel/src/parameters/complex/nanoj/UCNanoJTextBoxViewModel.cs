/*
 * Text box editor that adds nothing to the base class's bound value, description and tooltip.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

public class UCNanoJTextBoxViewModel : UCNanoJBaseViewModel
{
    public UCNanoJTextBoxViewModel(lanbenia.pnds.service.modules.nanoj.objects.NanoJVariable variableItem) : base(variableItem)
    {
    }
}
