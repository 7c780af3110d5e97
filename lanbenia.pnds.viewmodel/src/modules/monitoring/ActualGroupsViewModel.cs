/*
 * Presents one actual-values group in the monitoring module as a list of child control view
 * models, one for each of the group's actual-value module entries. The constructor hooks the
 * Controls collection and the group's PropertyChanged before building the list, so every control
 * it adds is relocated into the group. A later reorder of Controls is written back to the group's
 * order and to the PositionNo of each entry. Commands add entries through the parameter wizard,
 * paste entries from the clipboard, or send messenger notifications that other recipients handle.
 * Detach unhooks these handlers, detaches the children and closes this model's modeless dialogs.
 */
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

using CommunityToolkit.Mvvm.Input;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.DependencyInjection;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.shared;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

namespace lanbenia.pnds.viewmodel.modules.monitoring;

public class ActualGroupsViewModel : ActualBaseViewModel, IPropertiesParameter
{
    /// <summary>
    /// Both services come from the global service provider when the field initializers run, which
    /// is before the constructor body.
    /// </summary>
    private readonly IDialogMessage _dialogMessageService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
    private readonly IClipboardService _clipboard = IocHandler.Instance.ServiceProvider.GetRequiredService<IClipboardService>();

    public ObservableCollection<ActualControlsViewModel> Controls { get; } = [];

    #region Constructor

    public ActualGroupsViewModel(PnDActualValuesGroup group)
        : base(group)
    {
        // This is subscribed before ReloadControls, so each Add during the first load reaches the
        // handler and calls RelocateNode.
        this.Controls.CollectionChanged += this.ActualValuesControlsCollectionchanges;
        this.Group.PropertyChanged += this.GroupPropertyChanged;

        this.ReloadControls();
        this.RefreshProjectProperties();

        // A copy elsewhere only changes clipboard contents, so raising PropertyChanged for the
        // paste command makes bindings fetch a new command whose CanExecute checks the clipboard
        // again.
        WeakReferenceMessenger.Default.Register<NotificationMessage>(this, (recipient, message) =>
        {
            if (message.Notification == "CopyMonitoringControlMessage")
            {
                OnPropertyChanged(nameof(PasteActualValuesParameterCommand));
            }
        });
    }

    #endregion

    #region Detach

    public override void Detach()
    {
        this.Controls.CollectionChanged -= this.ActualValuesControlsCollectionchanges;
        // The handler is removed first, so the Clear below does not reach it. The children are
        // detached from a copied list before the collection is emptied.
        this.Controls.ToList().ForEach(x =>
        {
            x.Detach();
        });
        this.Controls.Clear();
        this.Group.PropertyChanged -= GroupPropertyChanged;

        // This closes dialogs such as the one that ModelessDialogService.Show opens for this model
        // in OnActualValueGroupClickCommand.
        ModelessDialogService.CloseModelessDialogs(this, this.DataObject);

        base.Detach();
    }

    #endregion

    #region Properties

    /// <inheritdoc/>
    public new object DataObject
    {
        // This hides the base DataObject with the wrapped StructureModule, which the Group
        // property casts to PnDActualValuesGroup.
        get
        {
            return this.StructureModule;
        }
    }

    #endregion

    #region Commands

    public RelayCommand AddActualValuesParameterCommand
    {
        get
        {
            // Each read returns a new command. Its CanExecute comes from the base
            // IsEnabledDragAndDropMethod, which the remove, copy and properties commands also use.
            return new RelayCommand(this.OnAddActualValuesParameter, IsEnabledDragAndDropMethod);
        }
    }

    public RelayCommand PasteActualValuesParameterCommand
    {
        get
        {
            // Because the command is rebuilt on each read, a PropertyChanged for this name is what
            // refreshes its enabled state.
            return new RelayCommand(this.OnPasteActualValuesParameter, () => this.CanPasteActualValuesParameter);
        }
    }

    public RelayCommand<ActualGroupsViewModel> ActualValueGroupClickCommand
    {
        get
        {
            return new RelayCommand<ActualGroupsViewModel>(this.OnActualValueGroupClickCommand);
        }
    }

    public RelayCommand RemoveActualValuesGroupCommand
    {
        get
        {
            return new RelayCommand(this.OnRemoveActualValuesGroupCommand, IsEnabledDragAndDropMethod);
        }
    }

    public RelayCommand CopyActualValuesGroupCommand
    {
        get
        {
            return new RelayCommand(this.OnCopyActualValuesGroupCommand, IsEnabledDragAndDropMethod);
        }
    }

    public RelayCommand PropertiesActualValuesGroupsCommand
    {
        get
        {
            return new RelayCommand(this.OnPropertiesActualValuesGroups, IsEnabledDragAndDropMethod);
        }
    }

    #endregion

    #region CommandDelegates

    private void GroupPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // Only a change of the whole ActualValuesModuleEntries property rebuilds the list; other
        // group properties are ignored.
        if (e.PropertyName == nameof(PnDActualValuesGroup.ActualValuesModuleEntries))
        {
            ReloadControls();
        }
    }

    private void ReloadControls()
    {
        // The old children are detached and cleared before rebuilding. The Clear reports a Reset
        // with no NewItems, so nothing is relocated. Each Add that follows, one for each entry in
        // group order, is relocated by the handler.
        this.Controls.ToList().ForEach(x =>
        {
            x.Detach();
        });
        this.Controls.Clear();

        this.Group.ActualValuesModuleEntries.ToList().ForEach(x =>
        {
            this.Controls.Add(new ActualControlsViewModel(x, this));
        });
    }

    private void ActualValuesControlsCollectionchanges(object? sender, NotifyCollectionChangedEventArgs e)
    {
        // Add and Move both carry NewItems, so each added or moved control's entry is relocated
        // into this group.
        if (e.NewItems != null)
        {
            foreach (ActualControlsViewModel item in e.NewItems)
            {
                ProjectService.Project.RelocateNode(item.ModuleEntry, this.Group);
            }
        }

        if (e.Action == NotifyCollectionChangedAction.Move && e.NewItems != null)
        {
            // After the group's own MoveItem, PositionNo values are renumbered by comparing them
            // directly with the collection indices.
            this.Group.MoveItem(e.OldStartingIndex, e.NewStartingIndex);

            int position;

            // Moving down from 1 to 3 gives entries at 2 and 3 the positions 1 and 2, and the
            // entry at 1 gets 3. The range test comes first and excludes the old index, so each
            // entry is changed at most once.
            if (e.OldStartingIndex < e.NewStartingIndex)
            {
                foreach (ModuleEntry moduleEntry in this.Group.ModuleEntries)
                {
                    if (moduleEntry.PositionNo > e.OldStartingIndex
                        && moduleEntry.PositionNo <= e.NewStartingIndex)
                    {
                        position = moduleEntry.PositionNo;
                        moduleEntry.PositionNo = position - 1;
                        continue;
                    }

                    if (moduleEntry.PositionNo == e.OldStartingIndex)
                    {
                        moduleEntry.PositionNo = e.NewStartingIndex;
                    }
                }

                return;
            }

            // Moving up from 3 to 1 gives entries at 1 and 2 the positions 2 and 3, and the entry
            // at 3 gets 1.
            if (e.OldStartingIndex > e.NewStartingIndex)
            {
                foreach (ModuleEntry moduleEntry in this.Group.ModuleEntries)
                {
                    if (moduleEntry.PositionNo >= e.NewStartingIndex
                        && moduleEntry.PositionNo < e.OldStartingIndex)
                    {
                        position = moduleEntry.PositionNo;
                        moduleEntry.PositionNo = position + 1;
                        continue;
                    }

                    if (moduleEntry.PositionNo == e.OldStartingIndex)
                    {
                        moduleEntry.PositionNo = e.NewStartingIndex;
                    }
                }
            }
        }
    }

    private void OnAddActualValuesParameter()
    {
        // The wizard opens on page 1, limited to actual-value parameters, with this group's name.
        // Nothing changes unless it returns true.
        ParametersWizardViewModel dialogViewModel = IocHandler.Instance.ServiceProvider.GetRequiredService<ParametersWizardViewModel>();

        dialogViewModel.GroupName = this.Group.Name;
        dialogViewModel.ActivePage = 1;
        dialogViewModel.ParameterType = SimpleParametersTypeEnumerator.ActualValueParameter;
        bool? dialogResult = DialogService.ShowDialog(dialogViewModel);

        if (dialogResult == true)
        {
            var list = dialogViewModel.DataEntryCollection;
            var type = dialogViewModel.ModuleType;
            foreach (var item in list)
            {
                // One module entry is built for each selected dictionary item, with Engineer
                // accessibility. Its control type depends on the wizard's single ModuleType:
                // Boolean gives CheckBox, Scaled gives RunningLabel, Raw gives ScaledLabel, Enum
                // gives ComboBox, and any other type gives None.
                var dataEntry = new PnDActualValueModuleEntry
                {
                    Name = Resources.ActualGroupsViewModel_OnAddActualValuesParameter_Module_Entry__1,
                    Index = (int)(item as IObjectDictionaryElement).Index,
                    Subindex = (int)(item as IObjectDictionaryElement).SubIndex,
                    Accessibility = UserRoles.Engineer,
                    ControlType = type switch
                    {
                        ModuleEntryType.ActualValueBoolean => ActualValuesControlTypeEnum.CheckBox,
                        ModuleEntryType.ActualValueScaled => ActualValuesControlTypeEnum.RunningLabel,
                        ModuleEntryType.ActualValueRaw => ActualValuesControlTypeEnum.ScaledLabel,
                        ModuleEntryType.ActualValueEnum => ActualValuesControlTypeEnum.ComboBox,
                        _ => ActualValuesControlTypeEnum.None,
                    },
                };

                // The data entry is made from the item and its ValueType, then attached using the
                // current system's device dictionary.
                IObjectDictionaryElement element = DataEntryFactory.CreateDataEntry(item as IObjectDictionaryElement, (item as IObjectDictionaryElement).ValueType);
                dataEntry.AddDataEntry(element as DataEntryBase, ProjectService.CurrentSystem.SystemDevice.DeviceDictionary);

                this.Group.AddActualValueModuleEntry(dataEntry);
            }

            // Controls is re-announced and other view models are told to refresh their
            // actual-values lists.
            OnPropertyChanged(nameof(Controls));
            WeakReferenceMessenger.Default.Send(new NotificationMessage("RefreshActualValuesListMessage"));
        }
    }

    private void OnPasteActualValuesParameter()
    {
        PnDActualValueModuleEntry? pnDActualValueModuleEntry = _clipboard.PasteModuleEntry<PnDActualValueModuleEntry>();

        // If the clipboard holds no matching entry, the paste quietly does nothing.
        if (pnDActualValueModuleEntry is null)
        {
            return;
        }

        pnDActualValueModuleEntry.WithDataEntry(pnDActualValueModuleEntry.DataEntry, true);

        this.Group.AddActualValueModuleEntry(pnDActualValueModuleEntry);
        // Unlike the add path, the check runs against the dictionary of the system the group
        // itself belongs to.
        this.Group.DataEntriesToODCheck(this.Group.GetPnDSystem().SystemDevice.DeviceDictionary);

        OnPropertyChanged(nameof(Controls));
        WeakReferenceMessenger.Default.Send(new NotificationMessage("RefreshActualValuesListMessage"));
    }

    private void OnPropertiesActualValuesGroups()
    {
        // The properties message carries this model, which as IPropertiesParameter exposes
        // Properties to the handler.
        WeakReferenceMessenger.Default.Send(new ChangePropertiesMessage(this, true));
    }

    private void OnActualValueGroupClickCommand(ActualGroupsViewModel? group)
    {
        // The command parameter is ignored, and this model is always the one shown.
        ModelessDialogService.Show(this, false, true, true);
    }

    private void OnRemoveActualValuesGroupCommand()
    {
        // Removal happens only after the user confirms. The view model owning the groups, as
        // message recipient, then performs it.
        bool userResult = _dialogMessageService.ShowQuestion(Resources.msgAreYouSure, Resources.msgDelete);
        if (userResult)
            WeakReferenceMessenger.Default.Send(new NotificationMessage<ActualGroupsViewModel>(this, "RemoveActualValuesGroupMessage"));
    }

    private void OnCopyActualValuesGroupCommand()
    {
        WeakReferenceMessenger.Default.Send(new NotificationMessage<ActualGroupsViewModel>(this, "CopyActualValuesGroupMessage"));
    }

    #endregion

    #region Properties

    public bool CanPasteActualValuesParameter
    {
        // The clipboard is queried on every read, which is why the copy notification above
        // re-raises the paste command.
        get { return _clipboard.IsAvailableModuleEntry<PnDActualValueModuleEntry>(); }
    }

    public string Name
    {
        get
        {
            return this.Group.Name;
        }
    }

    #endregion

    #region Group

    public PnDActualValuesGroup Group
    {
        get
        {
            return (PnDActualValuesGroup)this.StructureModule;
        }
    }


    #endregion

    #region IPropertiesParameter

    /// <summary>
    /// The setter never replaces the collection. It copies values only onto keys that already
    /// exist, and ignores incoming keys that have no match.
    /// </summary>
    ObservableCollection<PnDKeyValuePair> IPropertiesParameter.Properties
    {
        get
        {
            return this.Properties;
        }
        set
        {
            foreach (var kvp in value)
            {
                var propertiesProperty = this.Properties.FirstOrDefault(el => el.Key == kvp.Key);
                if (propertiesProperty != null)
                {
                    propertiesProperty.Value = kvp.Value;
                }
            }
        }
    }

    #endregion
}
