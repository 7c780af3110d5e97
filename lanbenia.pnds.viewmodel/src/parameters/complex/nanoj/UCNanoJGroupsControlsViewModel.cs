/*
 * Builds the view model for one group of NanoJ variables. It copies the group's name and
 * description and creates one editor per variable, choosing a text box, combo box or eight-bit
 * editor from the variable's control type. Each editor starts visible or collapsed, and enabled or
 * disabled, from the variable's numeric Visible and Enabled fields. The expanded state is read
 * from and written to the group object itself rather than kept here.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.service.modules.nanoj.enums;
using lanbenia.pnds.service.modules.nanoj.objects;

public class UCNanoJGroupsControlsViewModel : ObservableRecipient
{
    private readonly NanoJVariableArray variablesGroup;

    private ObservableCollection<ObservableRecipient> nanoJVariablesControls = new ObservableCollection<ObservableRecipient>();

    public UCNanoJGroupsControlsViewModel(NanoJVariableArray variablesGroup)
    {
        IsActive = true;
        this.variablesGroup = variablesGroup;
        VariableItemName = this.variablesGroup.Name;
        VariableItemDescription = this.variablesGroup.Description;
        foreach (var variable in this.variablesGroup.Variables)
        {
            switch (variable.ControlType)
            {
                case NanoJVisualComponents.NG_TextBox:
                    // Visible 0 collapses the editor and any other number shows it; Enabled 0
                    // disables it and any other number enables it. The initializer runs after the
                    // editor's constructor has already parsed or normalized the value.
                    nanoJVariablesControls.Add(new UCNanoJTextBoxViewModel(variable) { Visibility = variable.Visible == 0 ? Visibility.Collapsed : Visibility.Visible, IsEnabled = variable.Enabled != 0 });
                    break;
                case NanoJVisualComponents.NG_CombBox:
                    nanoJVariablesControls.Add(new UCNanoJComboBoxViewModel(variable) { Visibility = variable.Visible == 0 ? Visibility.Collapsed : Visibility.Visible, IsEnabled = variable.Enabled != 0 });
                    break;
                case NanoJVisualComponents.NG_8Din:
                    nanoJVariablesControls.Add(new UCNanoJ8BitViewModel(variable) { Visibility = variable.Visible == 0 ? Visibility.Collapsed : Visibility.Visible, IsEnabled = variable.Enabled != 0 });
                    break;
                default:
                    // Any other control type makes the whole constructor throw, so no group view
                    // model is returned.
                    throw new System.NotImplementedException();
            }
        }

        // The collection was filled through the field, so it is announced once here.
        OnPropertyChanged("NanoJVariablesControls");
    }

    public bool IsExpanded
    {
        get => variablesGroup.IsExpanded;
        set
        {
            // Stores and notifies only on a real change.
            if (variablesGroup.IsExpanded != value)
            {
                variablesGroup.IsExpanded = value;
                OnPropertyChanged(nameof(IsExpanded));
            }
        }
    }

    public bool IsLevelVisible => true;

    public string VariableItemDescription { get; private set; }

    public string VariableItemName { get; private set; }

    public ObservableCollection<ObservableRecipient> NanoJVariablesControls
    {
        get => nanoJVariablesControls;
        set
        {
            nanoJVariablesControls = value;
            OnPropertyChanged("NanoJVariablesControls");
        }
    }
}
