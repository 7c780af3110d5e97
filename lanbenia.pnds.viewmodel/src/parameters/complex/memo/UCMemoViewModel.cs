/*
 * Presents one module entry as a memo, a single text value with a command that switches between
 * showing and editing it. The constructor gives the entry a string data entry before anything
 * reads it. DataEntryValue falls back to a placeholder resource, and Value changes are forwarded
 * so the view refreshes.
 */
using System.ComponentModel;
using System.Linq;

using CommunityToolkit.Mvvm.Input;

using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.application.areas.navigation;

namespace lanbenia.pnds.viewmodel.parameters.complex.memo;

public class UCMemoViewModel : UCBaseViewModel
{
    private bool isInEditState = false;
    
    public UCMemoViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        // Only an entry without a DataEntry is adjusted; an existing one is kept.
        if (moduleEntry.DataEntry == null)
        {
            // Check if moduleEntry has a DataEntry in its DataEntries collection
            var firstStringDataEntry = moduleEntry.DataEntries.FirstOrDefault() as DataEntry<string>;
            if (firstStringDataEntry != null)
            {
                // Clone the found DataEntry and assign it to ModuleEntry.DataEntry
                ModuleEntry.DataEntry = firstStringDataEntry.Clone() as DataEntry<string>;
                // Remove the original DataEntry from the DataEntries collection
                moduleEntry.DataEntries.Remove(firstStringDataEntry);
            }
            else
            {
                // Else create a new one (but no AdditionalData)
                ModuleEntry.DataEntry = new DataEntry<string>();
            }
        }
    }
    
    /// <summary>
    /// Each read builds a new RelayCommand.
    /// </summary>
    public RelayCommand EditMemoTextCommand => new RelayCommand(OnEditMemoTextCommand);
    
    public string DataEntryValue
    {
        get
        {
            // The placeholder is shown when the entry is missing, not a string entry, or has a
            // null Value.
            if (ModuleEntry?.DataEntry is DataEntry<string> dataEntry && dataEntry.Value != null)
            {
                return dataEntry.Value;
            }

            return lanbenia.pnds.viewmodel.Properties.Resources.UCMemoViewModel_DataEntryValue_Click_to_add_text_here;
        }
    }

    public bool IsInEditState
    {
        get => isInEditState;
        set
        {
            isInEditState = value;
            // Raised on every set, even when the value is unchanged.
            OnPropertyChanged(nameof(IsInEditState));
        }
    }
    
    public void ToggleEditState()
    {
        IsInEditState = !IsInEditState;
    }
    
    private void OnEditMemoTextCommand()
    {
        ToggleEditState();
    }
    
    protected override void OnDataEntryPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        base.OnDataEntryPropertyChanged(sender, e);
    
        // The view binds to the derived DataEntryValue, so a Value change must be reported under
        // that name.
        if (e.PropertyName == nameof(DataEntry<string>.Value))
        {
            OnPropertyChanged(nameof(DataEntryValue));
        }
    }
}
