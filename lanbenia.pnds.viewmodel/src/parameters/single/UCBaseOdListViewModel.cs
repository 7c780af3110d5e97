/*
 * Shared view-model logic for editing a module entry whose value is chosen from a list. It exposes
 * the list items reordered by the selected arrangement and sorting, and compares the selected item
 * with the last value read from the device. It also raises a close request when the finish command
 * runs. Arrangement and sorting are copied into the list data entry through the generated change
 * hooks. Change notifications from the data entry either go to this class's own properties or to
 * an overridable hook, and derived classes supply the read and write commands.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;

namespace lanbenia.pnds.viewmodel.parameters.single;


public abstract partial class UCBaseOdListViewModel : UCBaseOdViewModel, IDialogRequestClose, IWriteValue, IArrangeableListViewModel
{
    #region private members

    protected const string HexStringPrefix0X = "0x";
    /// <summary>
    /// Both settings notify SortedListItems, so any change makes bound lists query the arranged
    /// order again.
    /// </summary>
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SortedListItems))]
    private ArrangementMethods _arrangementMethod;
    [ObservableProperty, NotifyPropertyChangedFor(nameof(SortedListItems))]
    private SortingMethods _sortingMethod;
    [ObservableProperty]
    private string _tooltipText = string.Empty;
    #endregion private members

    #region constructor/destructor

    protected UCBaseOdListViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel)
    {
        // The close request is sent with true in its event arguments, and nothing runs if no
        // handler is attached.
        FinishCommand = new ActionDlgCommand(_ =>
          {
              CloseRequested?.Invoke(this, new(true));
          });
    }

    #endregion constructor/destructor

    #region public members

    /// <summary>
    /// Every read looks up the actual value and, as a side effect, updates TooltipText, so reading
    /// this property can raise a TooltipText change.
    /// </summary>
    public string LastReadValue
    {
        get
        {
            PnDKeyValuePair foundKeyValuePair = FindActualValueFromList();

            return UpdateLastReadValue(foundKeyValuePair);
        }
    }

    /// <summary>
    /// A missing pair never yields null: the localized illegal-value text is returned and the
    /// tooltip explains it, while a found pair clears the tooltip.
    /// </summary>
    private string UpdateLastReadValue(PnDKeyValuePair? foundKeyValuePair)
    {
        if (foundKeyValuePair is not null)
        {
            TooltipText = string.Empty;
            return foundKeyValuePair.Value;
        }
        else
        {
            TooltipText = GetIllegalValueTooltip();
            return lanbenia.pnds.viewmodel.Properties.Resources.ucDropDown_IllegalValue;
        }
    }
    public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

    public ICommand FinishCommand { get; }

    public RelayCommand WriteValueCommand
    {
        // A new RelayCommand instance is created on every get.
        get { return new RelayCommand(OnWriteValueCommand); }
    }

    public void OnValidationCheckCommand()
    {
        IsSafeValue = true;
        OnPropertyChanged(nameof(IsSafeValue));
    }
    public void OnUnValidationCheckCommand()
    {
        IsSafeValue = false;
    }

    public IEnumerable<PnDKeyValuePair> SortedListItems
    {
        get
        {
            // For any data entry that is not a list entry, the result is an empty sequence rather
            // than null.
            if (DataEntry is ObjectDictionaryListDataEntry listDataEntry)
            {
                return ListItemsArranger.Arrange(listDataEntry.ListItems, ArrangementMethod, SortingMethod);
            }
            return Enumerable.Empty<PnDKeyValuePair>();
        }
    }

    protected void SyncArrangementAndSorting(ObjectDictionaryListDataEntry dataEntry)
    {
        // The backing fields are written directly, so the generated change hooks do not run.
        // Nothing is written back to the data entry and no change is raised for these properties
        // or SortedListItems. UpdateUserSelection then lets derived classes react.
        _arrangementMethod = dataEntry.ArrangementMethod;
        _sortingMethod = dataEntry.SortingMethod;
        UpdateUserSelection();
    }

    public virtual void UpdateUserSelection()
    {
    }

    public override bool HasDifference
    {
        get
        {
            // Without a connected system there is no read value to compare, so no difference is
            // reported.
            if (!ProjectService.IsCurrentSystemConnected)
            {
                return false;
            }

            if (DataEntry is ObjectDictionaryListDataEntry listDataEntry)
            {
                PnDKeyValuePair? pnDKeyValuePair = listDataEntry.SelectedValueItem;
                if (pnDKeyValuePair is not null)
                {
                    // If the read value is not in the list, LastReadValue returns the
                    // illegal-value text, so any selection then counts as different.
                    return pnDKeyValuePair.Value != LastReadValue;
                }
            }
            return false;
        }
    }

    public abstract void OnWriteValueCommand();
    public abstract void OnReadValueCommand();

    public override void UpdatePropertyValueByKey(string key, string value)
    {
        PnDKeyValuePair? pnDKeyValuePair = ModuleEntry.Properties.FirstOrDefault(i => i.Key == key);
        if (pnDKeyValuePair is not null)
        {
            int index = ModuleEntry.Properties.IndexOf(pnDKeyValuePair);

            // For an existing IsButtonVisible entry, the value argument is ignored and the pair is
            // forced to the button type with the edit-list caption. A new entry keeps the given
            // value, and keys other than IsButtonVisible only reach the base.
            if (key == EnumHelper.GetDescription(PropertiesType.IsButtonVisible))
            {
                if (ModuleEntry.Properties[index] is ButtonPropertyKeyValuePair buttonPropertyKeyValuePair)
                {
                    buttonPropertyKeyValuePair.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Button);
                    buttonPropertyKeyValuePair.Value = Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___;
                }
            }
        }
        else
        {
            if (key == EnumHelper.GetDescription(PropertiesType.IsButtonVisible))
            {
                ModuleEntry.Properties.Add(new ButtonPropertyKeyValuePair() { Key = key, Value = value, PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Button) });
            }
        }

        base.UpdatePropertyValueByKey(key, value);
    }

    protected override void OnDataEntryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
        // The base handler runs first for every change. Then LastReadValue is re-raised under the
        // same name, ListItems becomes SortedListItems, and any other name goes to the derived
        // hook.
        base.OnDataEntryPropertyChanged(sender, e);
        if (e.PropertyName == nameof(LastReadValue))
        {
            OnPropertyChanged(nameof(LastReadValue));
        }
        else if (e.PropertyName == nameof(ObjectDictionaryListDataEntry.ListItems))
        {
            OnPropertyChanged(nameof(SortedListItems));
        }
        else
        {
            OnListDataEntryPropertyChanged(sender, e);
        }
    }

    protected virtual void OnListDataEntryPropertyChanged(object? sender, PropertyChangedEventArgs e)
    {
    }

    public override void RefreshProjectProperties()
    {
        base.RefreshProjectProperties();

        // Drops the ExtendedPropertiesId entry and then makes sure the edit-list button property
        // is present with its caption.
        PnDKeyValuePair? defaultProperty = ModuleEntry.Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.ExtendedPropertiesId));
        ModuleEntry.Properties.Remove(defaultProperty);
        UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.IsButtonVisible), Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___);
    }

    #region WriteValue Order

    /// <summary>
    /// Runs only when the property is set through the generated setter, and copies the choice into
    /// the list data entry; other entry types are left untouched.
    /// </summary>
    partial void OnArrangementMethodChanged(ArrangementMethods value)
    {
        if (DataEntry is ObjectDictionaryListDataEntry listDataEntry)
        {
            listDataEntry.ArrangementMethod = value;
        }
    }
    partial void OnSortingMethodChanged(SortingMethods value)
    {
        if (DataEntry is ObjectDictionaryListDataEntry listDataEntry)
        {
            listDataEntry.SortingMethod = value;
        }
    }

    #endregion WriteValue Order
    #endregion public members
}
