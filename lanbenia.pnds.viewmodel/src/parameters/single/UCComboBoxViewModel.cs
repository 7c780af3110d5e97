using CommunityToolkit.Mvvm.ComponentModel;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;
using System;
using System.Linq;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    /// <summary>
    /// ViewModel class for controls that are referring to an <see cref="ObjectDictionaryElement"/>
    /// and when an entry of the <c>ListItems</c> of the object dictionary details is chosen
    /// a read or write SDO is executed
    /// </summary>
    public partial class UCComboBoxViewModel : UCBaseOdListViewModel
    {
        #region Private Data

        /// <summary>
        /// Dialog service.
        /// </summary>
        private readonly IDialogService dialogService;

        /// <summary>
        /// Member that stores the selected drop down key
        /// which is used as the value of the control
        /// </summary>
        private string _selectedDropDownKey;

        /// <summary>
        /// Member that stores the last read value
        /// </summary>
        private string _lastReadValue = string.Empty;

        /// <summary>
        /// Holds the actual value, which is displayed in the rich tool tip
        /// </summary>
        private string _toolTipActualValue = string.Empty;

        #endregion

        #region ctor

        /// <summary>
        /// Initializes a new instance of the <see cref="UCComboBoxViewModel"/> class.
        /// </summary>
        /// <param name="moduleEntry">The module entry.</param>
        /// <param name="parentViewModel">The parent view model.</param>
        public UCComboBoxViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel)
            : base(moduleEntry, parentViewModel)
        {
            // Only object-dictionary entries are converted to a list entry; for any other data
            // entry the control keeps its base state and no key is selected.
            if (moduleEntry.DataEntry is IObjectDictionaryElement objectDictionaryElement)
            {
                // Unsubscribe from data entry, since the property Value is updated immediately
                // when value of combo box is changed (1 bit switch change for example)
                DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;

                // evaluate type
                ObjectDictionaryListDataEntry objectDictionaryListDataEntry = CreateObjectDictionaryListDataEntry(objectDictionaryElement);                

                // When the source already is a list entry, its selection, arrangement and sorting
                // carry over so the converted entry shows the same choice and order.
                if (objectDictionaryElement is ObjectDictionaryListDataEntry listEntry)
                {
                    objectDictionaryListDataEntry.SelectedValueItem = listEntry.SelectedValueItem;
                    objectDictionaryListDataEntry.ArrangementMethod = listEntry.ArrangementMethod;
                    objectDictionaryListDataEntry.SortingMethod = listEntry.SortingMethod;
                }

                // copy the unique data using NodeId and subIndex to identify the object dictionary entry
                objectDictionaryListDataEntry.SetID(objectDictionaryElement.ID);

                // switch control to converted data entry
                moduleEntry.DataEntry = objectDictionaryListDataEntry;

                // set module entry after set data entry from the data entry change does not fire the
                // observable signal
                ModuleEntry = moduleEntry;

                // sync arrangement method and sorting method between object dictionary list data entry and ObjectDictionaryElementDetails
                SyncArrangementAndSorting(objectDictionaryListDataEntry);

                // check if we have a ObjectDictionaryListDataEntry and no selected value was set
                // we are assuming that only a HexNotation or DecNotation is possible at list items
                if (objectDictionaryElement is ObjectDictionaryListDataEntry && objectDictionaryListDataEntry.ListItems.Any() && objectDictionaryListDataEntry.SelectedValueItem == null)
                {
                    // we are assuming that the list is ascending. Setting the default selected value only to first make no sense.
                    objectDictionaryListDataEntry.SelectedValueItem = ListItemsArranger
                        .Arrange(objectDictionaryListDataEntry.ListItems, ArrangementMethod, SortingMethod)
                        .FirstOrDefault();
                }

                // The key stays null when the list is empty or nothing was selected, so the setter
                // is not called and no item is chosen.
                if(objectDictionaryListDataEntry.SelectedValueItem != null)
                {
                    // Goes through the property setter so the matching item in SortedListItems is
                    // also pushed to the data entry and to SelectedDropDownItem.
                    SelectedDropDownKey = objectDictionaryListDataEntry.SelectedValueItem.Key;
                }

                // Read after the data entry is switched, so the tooltip uses the value of the
                // converted list entry.
                _lastReadValue = GetLastReadValue();
            }

            // Resolved after the conversion, so the dialog service is available in both branches,
            // including for entries that are not object-dictionary elements.
            dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
            RefreshProjectProperties();
        }

        #endregion

        #region Methods

        /// <summary>
        /// Updates the user selection.
        /// </summary>
        public override void UpdateUserSelection()
        {
            base.UpdateUserSelection();

            if (DataEntry is ObjectDictionaryListDataEntry edf)
            {
                // Writes the backing field directly, bypassing the setter, so the data entry is
                // not written back while being refreshed from it.
                _selectedDropDownKey = edf.SelectedValueItem?.Key;
                OnPropertyChanged(nameof(SelectedDropDownKey));
            }

            // Matched by key, so SelectedDropDownItem becomes null when the key is null or not in
            // the current sorted list.
            SelectedDropDownItem = SortedListItems.FirstOrDefault(pair => pair.Key == _selectedDropDownKey);
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets or sets the selected drop down key, which is used as the value of the control.
        /// </summary>
        public string SelectedDropDownKey
        {
            get { return _selectedDropDownKey; }
            set
            {
                // The key is stored even when no list item matches it; in that case the data entry
                // and SelectedDropDownItem keep their previous values.
                _selectedDropDownKey = value;

                if (DataEntry is ObjectDictionaryListDataEntry edf)
                {                    
                    if (SortedListItems.FirstOrDefault(pair => pair.Key == _selectedDropDownKey) is PnDKeyValuePair svi)
                    {
                        edf.SelectedValueItem = svi;
                        SelectedDropDownItem = svi;
                    }
                }

                OnPropertyChanged(nameof(SelectedDropDownKey));
            }
        }

        /// <summary>
        /// Gets the actual value, which is displayed in the rich tool tip.
        /// </summary>
        /// <value>
        /// The tool tip text for the last read value.
        /// </value>
        public string ToolTipActualValue
        {
            get
            {
                // workaround because combobox does not have a setter for the text
                _toolTipActualValue = GetTooltipForListDataEntry(_lastReadValue);
                // Rebuilt from the last read value on every read, so the tooltip follows the
                // latest value without a setter.
                return _toolTipActualValue;
            }
        }

        /// <summary>
        /// This property is needed to get a two way binding to the wpf control.
        /// The value of SelectedItem of the UCComboBox is changed to the new selected drop down
        /// when the user selects one entry from the drop down.
        /// </summary>
        [ObservableProperty]
        private PnDKeyValuePair _selectedDropDownItem;

        #endregion

        #region Methods

        /// <summary>
        /// Called when [write value command].
        /// </summary>
        public override void OnWriteValueCommand()
        {
            // GIT #310: Prevent error when moving device.
            if (ProjectService.CurrentSystem.SystemDevice.ConnectionState == Nlc.DeviceConnectionStateInfo.Connected)
            {
                // The connection is checked first, so a disconnected device gets a warning instead
                // of a write attempt.
                if ((DataEntry is ObjectDictionaryListDataEntry edf) && IsWriteCommandAllowed())
                {
                    // assign only display key (editable name) to value
                    if (edf?.SelectedValueItem?.Key is string key)
                    {
                        // depending on the list data type the value of SelectedValueItem must be converted back to int32 or uint32 correctly now
                        int toBase = 10;

                        // A key holding the hex prefix is parsed in base 16, otherwise in base 10;
                        // for example "0x1F" gives 31 and "31" gives 31.
                        if (key.Contains(HexStringPrefix0X))
                        {
                            toBase = 16;
                        }

                        // Convert.ToInt32 throws on a key that is not a number in the chosen base
                        // or that does not fit in 32 bits.
                        edf.Value = Convert.ToInt32(key, toBase);

                        ProjectService.HasChanged = true;
                    }

                    // convert edf.Value back to int will handle all types of int since edf.Value (and LastReadValue) are always stored as int in its nature
                    int value = edf.GetValueAsInt();
                    // The value is written even if no key is selected; in that case the current
                    // edf.Value is sent unchanged.
                    ModuleEntry.GetPnDSystem().SystemDevice.WriteObjectDictionaryElement(edf, value);
                }
            }
            else
            {
                wpfDialog.ShowWarning(Resources.UCTextBoxViewModel_OnWriteValueCommand_Device_is_not_connected, Resources.UCTextBoxViewModel_OnWriteValueCommand_Write_value);
            }
        }
        /// <summary>
        /// Called when [read value command].
        /// </summary>
        public override void OnReadValueCommand()
        {
            if (DataEntry is ObjectDictionaryListDataEntry edf && IsReadCommandAllowed())
            {
                // A read only restores the value last read from the device into the entry and
                // marks the project changed; no device access happens here.
                edf.Value = edf.LastReadValue;
                ProjectService.HasChanged = true;
            }
        }

        /// <summary>
        /// Called when [list data entry property changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The <see cref="System.ComponentModel.PropertyChangedEventArgs"/> instance containing the event data.</param>
        protected override void OnListDataEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            if (e.PropertyName == nameof(ObjectDictionaryListDataEntry.SelectedValueItem))
            {
                // Goes through the setter so the view model selection follows a selection made on
                // the data entry.
                SelectedDropDownKey = (sender as ObjectDictionaryListDataEntry).SelectedValueItem?.Key;
            } 
            else if (e.PropertyName == nameof(ObjectDictionaryListDataEntry.Value))
            {
                // A change of Value only raises LastReadValue, so bindings to it refresh.
                OnPropertyChanged(nameof(LastReadValue));
            }
        }

        /// <summary>
        /// Handles the current cell changed event within the
        /// property grid.
        /// </summary>
        /// <param name="sender">The sender.</param>
        public override void OnCurrentCellChanged(object sender)
        {
            base.OnCurrentCellChanged(sender);

            if (sender is PnDKeyValuePair edf)
            {
                // Changing the object list cell can change how the last read value is shown, so
                // its binding is refreshed.
                if (EnumHelper.GetDescription(PropertiesType.ObjectList) == edf.Key)
                {
                    OnPropertyChanged(nameof(LastReadValue));
                }

                // A new arrangement or sorting method reorders the list, so the selected item
                // binding is raised again to match the new order.
                if (EnumHelper.GetDescription(PropertiesType.ArrangementMethodKey) == edf.Key || EnumHelper.GetDescription(PropertiesType.SortingMethodKey) == edf.Key)
                {
                    if (DataEntry is ObjectDictionaryListDataEntry)
                    {
                        OnPropertyChanged(nameof(ObjectDictionaryListDataEntry.SelectedValueItem));
                    }
                }

                // Runs for every key-value cell change, after the specific notifications above.
                RefreshProjectProperties();
            }
        }

        #endregion
    }
}
