/*
 * Edits a variable that must hold one of a list of enumerated entries, exposing the list and the
 * chosen entry for a combo box.
 */
using CommunityToolkit.Mvvm.Input;
using System.Collections.ObjectModel;
using System.Linq;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

public class UCNanoJComboBoxViewModel : UCNanoJBaseViewModel
{
    private readonly lanbenia.pnds.service.modules.nanoj.objects.NanoJVariable variable;

    private lanbenia.pnds.service.modules.nanoj.objects.NanoJEnumValue selectedValue;
    private ObservableCollection<lanbenia.pnds.service.modules.nanoj.objects.NanoJEnumValue> allowedValues;

    public UCNanoJComboBoxViewModel(lanbenia.pnds.service.modules.nanoj.objects.NanoJVariable variableItem) : base(variableItem)
    {
        variable = variableItem;
        AllowedValues = new ObservableCollection<lanbenia.pnds.service.modules.nanoj.objects.NanoJEnumValue>(variableItem.AllowedValues);

        // If the stored text matches no allowed entry, it is replaced by the first entry's value,
        // or by an empty string when the list is empty. This writes the variable directly, so no
        // notification is raised.
        if (variableItem.AllowedValues.FirstOrDefault(value => value.Value == variable.Value) == null)
        {
            variable.Value = AllowedValues.Count > 0 ? AllowedValues[0].Value : string.Empty;
        }

        // Going through the setter pushes the match into Value. With an empty list the match is
        // null, so Value changes from the empty string to null.
        SelectedValue = AllowedValues.FirstOrDefault(value => value.Value == variable.Value);
    }

    public lanbenia.pnds.service.modules.nanoj.objects.NanoJEnumValue SelectedValue
    {
        get => selectedValue;
        set
        {
            selectedValue = value;
            // Writing the entry's string makes the choice persist in the variable; a null
            // selection writes null.
            Value = selectedValue?.Value;
            OnPropertyChanged("SelectedValue");
        }
    }

    public ObservableCollection<lanbenia.pnds.service.modules.nanoj.objects.NanoJEnumValue> AllowedValues
    {
        get => allowedValues;
        set
        {
            allowedValues = value;
            OnPropertyChanged("AllowedValues");
        }
    }
}
