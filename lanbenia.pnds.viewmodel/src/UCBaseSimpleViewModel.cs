/*
 * Base view model for a control that shows and edits one module entry. The constructor turns
 * message reception on, sets up simple editability rules, reads the prefix-visibility setting and
 * builds the object-dictionary prefix. Property-grid edits arrive in HandlePropertyTypeChange,
 * which updates the module entry and raises change notifications so bound views reread it.
 * Changing the index or subindex runs OnUpdateODEntry, which rebuilds the data entry from the
 * device dictionary and updates the type, help and name properties. User-level changes recompute
 * visibility and editability.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Messaging;

using Microsoft.Extensions.DependencyInjection;

using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.settings;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.visibility;
using lanbenia.pnds.viewmodel.application.visibility.strategies.editability;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.techbase.utils;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.messages.galasoft;

using System;
using System.Linq;

namespace lanbenia.pnds.viewmodel;

public abstract partial class UCBaseSimpleViewModel : BaseControlViewModel, IRecipient<SettingsOptionChangedMessage<bool>>
{
    /// <summary>
    /// Resolved from the service container in the constructor and read once there for the initial
    /// prefix visibility.
    /// </summary>
    protected SettingsService _settingsService;
    private readonly EditabilityContext editabilityContext;

    [ObservableProperty]
    private string _prefix = "[]";

    [ObservableProperty]
    private bool _isPrefixVisible;

    protected UCBaseSimpleViewModel(ModuleEntry moduleEntry)
        : base(moduleEntry)
    {
        // Setting IsActive lets the Receive handler below get settings messages.
        IsActive = true;
        editabilityContext = new EditabilityContext(ModuleEntry, UserLevelService, ProjectService);
        editabilityContext.SetEditabilityStrategy(new SimpleEditabilityStrategy());
        _settingsService = IocHandler.Instance.ServiceProvider.GetRequiredService<SettingsService>();
        // The stored setting must be a boxed bool; any other value makes this cast throw during
        // construction.
        IsPrefixVisible = (bool)_settingsService[SettingsOptionKeys.WorkDeskOdPrefix];
        UpdatePrefix();
    }

    public virtual object DataObject { get; }

    public virtual string Description { get; }

    public virtual string EntryName { get; }

    public virtual string WindowCaption { get; }

    public virtual bool IsEnabled { get; }

    public virtual IModelessDialogService ModelessDialogService { get; set; }

    public virtual bool IsControlVisible { get; set; }

    public virtual bool IsEditable { get; set; }

    public string ConvertedValue
    {
        get
        { 
            return ModuleEntry.ConvertedValue; 
        }
        set
        {
            ModuleEntry.ConvertedValue = value;
            OnPropertyChanged(nameof(CustomBorderBrush));
        }
    }

    private void UpdatePrefix()
    {
        // For example, index hex "6040" and subindex hex "00" give the prefix "[6040:00]".
        if (DataEntry is IObjectDictionaryElement iobectDictionaryElement)
        {
            Prefix = $"[{iobectDictionaryElement.IndexAsHex}:{iobectDictionaryElement.SubindexAsHex}]";
        }
    }

    protected void CheckLevelState()
    {
        // When the control becomes hidden, modeless dialogs opened for this view model and its
        // DataObject are closed, so none stay open for a control that is not shown.
        IsControlVisible = _visibilityContext.CheckVisibility();
        if (!IsControlVisible)
        {            
            ModelessDialogService.CloseModelessDialogs(this, DataObject);
        }
    }

    protected void ChangeUserLevelProperty()
    {
        CheckLevelState();
        // Visibility is checked first, then editability. The result is also copied to the module
        // entry, which must be an ItemViewModel or the cast throws.
        IsEditable = editabilityContext.CheckEditability();
        ((ItemViewModel)ModuleEntry).IsEditable = IsEditable;
    }

    protected override void HandlePropertyTypeChange(PropertiesType propertiesType, PnDKeyValuePair pndKeyValuePair)
    {
        switch (propertiesType)
        {
            case PropertiesType.Description:
                ModuleEntry.Description = pndKeyValuePair.Value;
                OnPropertyChanged(nameof(Description));
                break;

            case PropertiesType.USESODSUBINDEX:
            case PropertiesType.ODSubEntries:
                // Rejected input shows an error and returns at once, which skips the DataEntry and
                // ConvertedValue notifications at the end of the method.
                if (OnChangeODEntry(pndKeyValuePair))
                {
                    OnUpdateODEntry();
                }
                else
                {
                    wpfDialog.ShowError(Resources.ActualBaseControlsViewModel_OnCurrentCellChanged_Invalid_input_, "Cell value changed");
                    return;
                }

                OnPropertyChanged(nameof(IsPropertyEnabled));
                OnPropertyChanged(nameof(DataEntry));

                // The notifications are raised both before and after the refresh, so views see the
                // state on both sides of it.
                RefreshProjectProperties();

                OnPropertyChanged(nameof(IsPropertyEnabled));
                OnPropertyChanged(nameof(EntryName));
                OnPropertyChanged(nameof(Description));
                OnPropertyChanged(nameof(WindowCaption));
                OnPropertyChanged(nameof(IsEnabled));
                OnPropertyChanged(nameof(IsEditable));
                OnPropertyChanged(nameof(DataEntry));
                break;

            case PropertiesType.ODFormat:
                ModuleEntry.ODFormat = pndKeyValuePair.Value;
                ParseODFormat(ModuleEntry.ODFormat);
                break;

            case PropertiesType.UserLevelState:
                CheckLevelState();
                break;

            case PropertiesType.UserLevelEditable:
                ChangeUserLevelProperty();
                break;
        }
        // Every case that does not return early reaches here, including property types that no
        // case matches.
        OnPropertyChanged(nameof(DataEntry));
        OnPropertyChanged(nameof(ConvertedValue));
    }

    private void OnUpdateODEntry()
    {
        if (DataEntry is IObjectDictionaryElement objDictElem)
        {
            try
            {
                objDictElem.ClearErrors(PnDErrorGroups.OnlineOnly);
                objDictElem.ClearWarnings(PnDWarningGroups.OnlineOnly);
                PnDSystem system = ModuleEntry.GetPnDSystem();
                // A null result is turned into an ArgumentOutOfRangeException, so an unknown index
                // goes through the same catch as a failed lookup.
                var objectSubEntryByIndex = system.SystemDevice.DeviceDictionary.GetObject(objDictElem.Index, objDictElem.SubIndex);
                if (objectSubEntryByIndex != null)
                {
                    var newDataEntry = DataEntryFactory.CreateDataEntry(objDictElem, objectSubEntryByIndex);
                    _moduleEntry.AddDataEntry(newDataEntry as DataEntryBase, system.SystemDevice.DeviceDictionary);
                    // The entry type now comes from the dictionary, so its combo box is locked.
                    // The catch path unlocks it again.
                    this.UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ODEntryType), newDataEntry.ValueType.ToString());
                    ToggleEditabilityOfComboBox(EnumHelper.GetDescription(PropertiesType.ODEntryType), false);

                    // Index and subindex are formatted in hex with the shared format keys. The
                    // text becomes the help topic index and, with auto refresh on, is sent as a
                    // "ShowHelpByIndex" notification.
                    string s = string.Format(Resources.ActualBaseControlsViewModel_OnCurrentCellChanged_od__0___1_, newDataEntry.Index.ToString(StringFormat.String_Format_X), newDataEntry.SubIndex.ToString(StringFormat.String_Format_X2));

                    ModuleEntry.HelpTopicIndex = s;

                    UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.HelpTopicIndex), s);
                    if (helpService.AutoRefreshHelp)
                        WeakReferenceMessenger.Default.Send<NotificationMessage<string>>(new NotificationMessage<string>(s, "ShowHelpByIndex"));

                    ProjectService.HasChanged = true;
                }
                else
                {
                    throw new ArgumentOutOfRangeException(string.Empty);
                }
            }
            catch (Exception ex) when (ex is ArgumentOutOfRangeException or NullReferenceException)
            {
                DataEntry.Name = string.Format(Resources.ActualBaseControlsViewModel_OnCurrentCellChanged_Unknown_parameter__0_____1_, objDictElem.IndexAsHex, objDictElem.SubindexAsHex);
                ToggleEditabilityOfComboBox(EnumHelper.GetDescription(PropertiesType.ODEntryType), true);
            }

            // This runs after success and after a caught failure, so the tooltip, the Name
            // property and the prefix always reflect the current index.
            objDictElem.DataEntryToOdCheck(ModuleEntry.GetPnDSystem().SystemDevice.DeviceDictionary);
            OnPropertyChanged(nameof(ErrorToolTipMessage));
            this.UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Name), objDictElem.Name);
            UpdatePrefix();
        }
    }

    private void ToggleEditabilityOfComboBox(string key, bool isEnabled)
    {
        // A missing key, or a property that is not a ComboBoxPropertyKeyValuePair, leaves
        // everything unchanged.
        PnDKeyValuePair? keyValuePair = ModuleEntry.Properties.FirstOrDefault(i =>
            i.Key == key);
        if (keyValuePair != null)
        {
            int p = ModuleEntry.Properties.IndexOf(keyValuePair);
            if (ModuleEntry.Properties[p] is ComboBoxPropertyKeyValuePair prop)
            {
                prop.IsControlEnabled = isEnabled;
            }
        }
    }

    /// <summary>
    ///     Receive settings option changed message.
    /// </summary>
    /// <param name="message">Message.</param>
    public void Receive(SettingsOptionChangedMessage<bool> message)
    {
        // Only the prefix setting is handled here; every other boolean settings message is
        // ignored.
        if (message.Key == SettingsOptionKeys.WorkDeskOdPrefix)
            IsPrefixVisible = message.Value;
    }
}
