/*
 * Base view model shared by the NanoJ variable editors. It wraps one variable, exposes its
 * description, text value and tooltip, holds the enabled and visibility flags that the group
 * assigns, and broadcasts an activation notification when clicked.
 */
namespace lanbenia.pnds.viewmodel.parameters.complex.nanoj;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.service.modules.nanoj.objects;
using lanbenia.wpfbase.messages.galasoft;
using System.Windows;

public class UCNanoJBaseViewModel : ObservableRecipient
{
    private readonly NanoJVariable variableItem;

    private bool isEnabled;
    private Visibility visibility;

    public UCNanoJBaseViewModel(NanoJVariable variableItem)
    {
        IsActive = true;
        this.variableItem = variableItem;
    }

    public RelayCommand UserControlClick => new RelayCommand(OnUserControlClick);

    public ObservableRecipient CurrentControl => this;

    public string Description => variableItem.Description;

    public bool IsControlVisible => true;

    public bool IsEnabled
    {
        get => isEnabled;
        set
        {
            isEnabled = value;
            OnPropertyChanged("IsEnabled");
        }
    }

    public Visibility Visibility
    {
        get => visibility;
        set
        {
            visibility = value;
            OnPropertyChanged("Visibility");
        }
    }

    /// <summary>
    /// Writes straight into the shared variable and only stores a string that differs. It then
    /// re-announces both Value and ToolTip, because the tooltip is built from the same text.
    /// </summary>
    public string Value
    {
        get => variableItem.Value;
        set
        {
            if (variableItem.Value != value)
            {
                variableItem.Value = value;
                OnPropertyChanged("Value");
                OnPropertyChanged("ToolTip");
            }
        }
    }

    public string ToolTip => string.Format(Properties.Resources.UCNanoJBaseViewModel_ToolTip_Value___0_, variableItem.Value);

    private void OnUserControlClick()
    {
        // Sends the action text on the default WeakReferenceMessenger; receivers of
        // NotificationMessage decide what it triggers.
        WeakReferenceMessenger.Default.Send(new NotificationMessage("ActivateProjectMessageAction"));
    }
}
