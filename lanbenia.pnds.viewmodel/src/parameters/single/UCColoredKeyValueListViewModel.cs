/*
 * Lets a user edit how an object dictionary entry is shown as colored ranges, and shows the
 * entry's current value as text, boldness and color. The constructor replaces the module entry's
 * data entry with an ObjectDictionaryColorRangeDataEntry, carrying over list settings when the old
 * entry already was one. It then builds the property grid rows and picks the displayed range.
 * Edits made in the grid arrive through OnCurrentCellChanged, which writes them into the data
 * entry, recomputes the display through UpdateColorRangeSettings and rebuilds the rows. Data entry
 * change notifications also trigger that recomputation, and arrangement and sorting choices
 * reshape DisplayedListItems.
 */
using System.Collections.Generic;
using System.Linq;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.enums.sorting;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.helpers;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.view.style;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.converters;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.utils;
using System;
using System.Windows.Input;
using System.Windows.Media;
using System.Drawing;

namespace lanbenia.pnds.viewmodel.parameters.single {

    public partial class UCColoredKeyValueListViewModel: UCBaseOdViewModel, IDialogRequestClose, IArrangeableListViewModel {

        // ---------------------------------------------------------------------------
        //                                  MEMBERS
        // ---------------------------------------------------------------------------

        private const string UNKNOWN = "Unknown";

        /// <summary>
        /// Only assigned through SelectedRangeColor, and the constructor sets it first, so the
        /// getter never returns it unset.
        /// </summary>
        private SolidColorBrush _selectedRangeColor;

        /// <summary>
        /// Overwritten on every read of ToolTipActualValue.
        /// </summary>
        private string _toolTipActualValue = string.Empty;

        private string _tooltipText = string.Empty;

        /// <summary>
        /// Whether the matched range asks for bold text; false when no range matches.
        /// </summary>
        [ObservableProperty]
        private bool _isBoldText;

        /// <summary>
        /// Shown until the constructor reads a value or UpdateColorRangeSettings picks a range
        /// description or the default text.
        /// </summary>
        [ObservableProperty]
        private string _textValueFromList = UNKNOWN;

        // ---------------------------------------------------------------------------
        //                                CONSTRUCTOR
        // ---------------------------------------------------------------------------

        public UCColoredKeyValueListViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) : base(moduleEntry, parentViewModel) {

            // Gives a defined color even when the entry is not an object dictionary element and
            // the block below is skipped.
            WpfApplicationInvoker.Invoke(() =>
                SelectedRangeColor = new SolidColorBrush(GenericResources.ReferencePrimaryColor));

            // Only object dictionary elements are rebuilt as color range entries; other entries
            // keep their data entry unchanged.
            if(moduleEntry.DataEntry is IObjectDictionaryElement objectDictionaryElement) {

                ((PropertyChangedPublisher)DataEntry).PropertyChanged -= OnDataEntryPropertyChanged;

                // A fresh entry is built from the element, so list settings must be copied over
                // explicitly below when the element already was a color range entry.
                var dataEntry = BaseControlViewModel.CreateObjectDictionaryColorRangeDataEntry(objectDictionaryElement);

                if(objectDictionaryElement is ObjectDictionaryColorRangeDataEntry existingEntry) {
                    // The list items are assigned as the same reference, so ranges edited later
                    // are shared with the old entry.
                    dataEntry.IsListRange = existingEntry.IsListRange;
                    dataEntry.ListItems = existingEntry.ListItems;
                    dataEntry.DefaultColor = existingEntry.DefaultColor;
                    dataEntry.DefaultText = existingEntry.DefaultText;
                    dataEntry.ArrangementMethod = existingEntry.ArrangementMethod;
                    dataEntry.SortingMethod = existingEntry.SortingMethod;
                }

                // Runs before the ID and ModuleEntry are set, so the view model's arrangement and
                // sorting match the stored ones from the start.
                SyncArrangementAndSorting(dataEntry);

                // Alpha is forced to 255, so the default color is always shown opaque whatever
                // alpha it stores.
                WpfApplicationInvoker.Invoke(() =>
                    SelectedRangeColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, dataEntry.DefaultColor.R, dataEntry.DefaultColor.G, dataEntry.DefaultColor.B)));

                // Keeps the element's ID, so the replacement entry stands for the same element.
                dataEntry.SetID(((IUniqueData)objectDictionaryElement).ID);
                moduleEntry.DataEntry = dataEntry;
                ModuleEntry = moduleEntry;

                // Writes the backing field directly, so no change notification is raised during
                // construction.
                _textValueFromList = GetLastReadValue();
            }

            // Closing reports true as the dialog result.
            FinishCommand = new ActionDlgCommand(p => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true)));

            // Builds the grid rows first; the color range settings below then choose the text and
            // color from the new entry.
            RefreshProjectProperties();
            if(ModuleEntry.DataEntry is ObjectDictionaryColorRangeDataEntry colorRangeEntry) {
                UpdateColorRangeSettings(colorRangeEntry);
            }
        }

        // ---------------------------------------------------------------------------
        //                                EVENTS
        // ---------------------------------------------------------------------------

        public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

        // ---------------------------------------------------------------------------
        //                                  PROPERTIES
        // ---------------------------------------------------------------------------

        public SolidColorBrush SelectedRangeColor {
            // Can return a brush that differs from the one last set, because the setter stores a
            // copy.
            get => _selectedRangeColor;
            set {
                // Builds a new brush from the value's ARGB components instead of storing the given
                // brush; value must not be null, since its Color is read.
                _selectedRangeColor = new SolidColorBrush(new System.Windows.Media.Color {
                        A = value.Color.A,
                        R = value.Color.R,
                        G = value.Color.G,
                        B = value.Color.B
                    });
                OnPropertyChanged(nameof(SelectedRangeColor));
            }
        }

        /// <summary>
        /// Changing it raises a notification for DisplayedListItems too, so the arranged list is
        /// read again.
        /// </summary>
        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayedListItems))]
        private ArrangementMethods _arrangementMethod; 

        [ObservableProperty]
        [NotifyPropertyChangedFor(nameof(DisplayedListItems))]
        private SortingMethods _sortingMethod;

        /// <summary>
        /// Bound to the dialog's finish action; it raises CloseRequested.
        /// </summary>
        public ICommand FinishCommand { get; }

        /// <summary>
        /// Computed anew on each read from the entry's list items; it is empty when the data entry
        /// is not a color range entry.
        /// </summary>
        public IEnumerable<ColorRangeProperty> DisplayedListItems {
            get {
                if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {
                    return ListItemsArranger.ArrangeColorRanges(entry.ListItems, ArrangementMethod, SortingMethod, entry.IsListRange);
                }
                return Enumerable.Empty<ColorRangeProperty>();
            }
        }

        /// <summary>
        /// Generated-property hook that stores the chosen arrangement in the data entry so it
        /// persists with the entry.
        /// </summary>
        partial void OnArrangementMethodChanged(ArrangementMethods value) {
            if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {
                entry.ArrangementMethod = value;
            }
        }

        /// <summary>
        /// Same as the arrangement hook, for the sorting method.
        /// </summary>
        partial void OnSortingMethodChanged(SortingMethods value) {
            if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {
                entry.SortingMethod = value;
            }
        }

        /// <summary>
        /// Writes the backing fields, not the generated properties, so the change hooks do not fire
        /// and no notifications are raised while constructing.
        /// </summary>
        private void SyncArrangementAndSorting(ObjectDictionaryColorRangeDataEntry dataEntry) {
            _arrangementMethod = dataEntry.ArrangementMethod;
            _sortingMethod = dataEntry.SortingMethod;
        }

        /// <summary>
        /// Keeps the grid row for one of the color range keys in the right shape: it adjusts an
        /// existing row, or appends a new one if none carries the key. The base implementation
        /// always runs afterwards.
        /// </summary>
        public override void UpdatePropertyValueByKey(string key, string value) {

            if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {

                // find PnDKeyValuePair in collection by key
                var pnDKeyValuePair = ModuleEntry.Properties.FirstOrDefault(i => i.Key == key);

                if(pnDKeyValuePair != null) {

                    var index = ModuleEntry.Properties.IndexOf(pnDKeyValuePair);

                    // For the default color key, the color comes from the row's own Value text;
                    // the value argument is not used in this branch.
                    if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultColor)) {
                        // cast it as colorrangeproperty
                        if(ModuleEntry.Properties[index] is ColorRangeProperty colorRangeProperty) {
                            // set propertytype for ColorRangeProperty item as ColorRange
                            colorRangeProperty.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.ColorRange);
                            // update range color by converting value as Color
                            colorRangeProperty.RangeColor = ColorHtmlStringConverter.ConvertColorFromString(colorRangeProperty.Value);
                            // we should update DefaultColor value of ObjectDictionaryColorRangeDataEntry (PropertyType.ObjectDictionaryColorRangeDefaultColor) which is Color
                            entry.DefaultColor = ColorHtmlStringConverter.ConvertColorFromString(colorRangeProperty.Value);
                        }
                    } else if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultText)) {
                        // update DefaultText value of ObjectDictionaryColorRangeDataEntry (PropertyType.ObjectDictionaryColorRangeDefaultText)
                        entry.DefaultText = value;
                    } else if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeListItemsButton)) {
                        // cast it as buttonpropertyitem
                        if(ModuleEntry.Properties[index] is ButtonPropertyKeyValuePair buttonPropertyKeyValuePair) {
                            // set propertytype for ButtonPropertyKeyValuePair item as Button
                            buttonPropertyKeyValuePair.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Button);
                            // update button value with the edit list caption
                            buttonPropertyKeyValuePair.Value = Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___;
                        }
                    } else if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeIsListSwitch)) {
                        // cast it as checkboxpropertyitem
                        if(ModuleEntry.Properties[index] is CheckBoxPropertyKeyValuePair checkBoxPropertyKeyValuePair) {
                            // set checkbox property type as switch
                            checkBoxPropertyKeyValuePair.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Switch);
                            // update bool value as string
                            checkBoxPropertyKeyValuePair.Value = entry.IsListRange.ToString();
                            // update isswitch value as true
                            checkBoxPropertyKeyValuePair.IsSwitch = true;
                        }
                    }
                } else {
                    // New rows are created only for the color, list button and list switch keys;
                    // no row is added here for the default text key. The color row's text comes
                    // from ColorTranslator.ToHtml, e.g. an unnamed color with RGB 0, 128, 0 gives
                    // "#008000".
                    if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultColor)) {

                        // create new entry in ModuleEntry Properties collection
                        ModuleEntry.Properties.Add(new ColorRangeProperty {
                            Key = key,
                            Value = ColorTranslator.ToHtml(entry.DefaultColor),
                            RangeColor = entry.DefaultColor,
                            PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.ColorRange)
                        });

                    } else if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeListItemsButton)) {

                        // create new entry in ModuleEntry Properties collection
                        ModuleEntry.Properties.Add(new ButtonPropertyKeyValuePair {
                            Key = key,
                            Value = value,
                            PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Button)
                        });

                    } else if(key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeIsListSwitch)) {

                        // create new entry in ModuleEntry Properties collection
                        ModuleEntry.Properties.Add(new CheckBoxPropertyKeyValuePair {
                            Key = key,
                            Value = value,
                            IsSwitch = true,
                            PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Switch)
                        });

                    }
                }
            }

            // Reached for every key and whatever the data entry type.
            base.UpdatePropertyValueByKey(key, value);
        }

        /// <summary>
        /// Reacts to any data entry property change by recomputing the displayed range and color.
        /// </summary>
        protected override void OnDataEntryPropertyChanged(object? sender, System.ComponentModel.PropertyChangedEventArgs e) {
            base.OnDataEntryPropertyChanged(sender, e);

            // Bindings that read through DataEntry are told to refresh.
            OnPropertyChanged(nameof(DataEntry));

            if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {
                UpdateColorRangeSettings(entry);
            }

            // Only a change of the ListItems property itself refreshes the arranged list.
            if(e.PropertyName == nameof(ObjectDictionaryColorRangeDataEntry.ListItems)) {
                OnPropertyChanged(nameof(DisplayedListItems));
            }
        }

        /// <summary>
        /// Computed from TextValueFromList on every read.
        /// </summary>
        public string ToolTipActualValue {
            get {
                _toolTipActualValue = GetTooltipForListDataEntry(TextValueFromList);
                return _toolTipActualValue;
            }
        }

        /// <summary>
        /// FindValueFromColorRangeList picks the range for the current value; when it returns null,
        /// the entry's defaults are shown instead. The dataEntry argument is only used for that
        /// fallback.
        /// </summary>
        private void UpdateColorRangeSettings(ObjectDictionaryColorRangeDataEntry dataEntry) {
            var foundColorRangeProperty = FindValueFromColorRangeList();
            if(foundColorRangeProperty != null) {
                IsBoldText = foundColorRangeProperty.RangeIsBolded;
                TextValueFromList = foundColorRangeProperty.RangeDescription;
                // Brush changes go through WpfApplicationInvoker, like the other color updates in
                // this class.
                WpfApplicationInvoker.Invoke(() =>
                     SelectedRangeColor = new SolidColorBrush(foundColorRangeProperty.WindowsMediaColor));
            } else {
                // no range matches the value: show the default text and color
                IsBoldText = false;
                // The default color is shown opaque, as in the constructor.
                TextValueFromList = dataEntry.DefaultText;
                WpfApplicationInvoker.Invoke(() =>
                    SelectedRangeColor = new SolidColorBrush(System.Windows.Media.Color.FromArgb(255, dataEntry.DefaultColor.R, dataEntry.DefaultColor.G, dataEntry.DefaultColor.B)));
            }
        }

        // --------------------------------------------
        // dummy (shared) properties
        //

        public string TooltipText {
            // Read-only; the backing field starts as an empty string.
            get => _tooltipText;
        }


        // ---------------------------------------------------------------------------
        //                                COMMANDS
        // ---------------------------------------------------------------------------

        [RelayCommand]
        private void AddRange() {
            // Appends a white, non-bold range from 0 to 0 for the user to edit, then notifies
            // DataEntry so bindings re-read it.
            if(DataEntry is ObjectDictionaryColorRangeDataEntry) {
                ((ObjectDictionaryColorRangeDataEntry)DataEntry).ListItems.Add(new ColorRangeProperty() {
                    MinRange = 0,
                    MaxRange = 0,
                    RangeColor = System.Drawing.Color.White,
                    RangeIsBolded = false
                });
                OnPropertyChanged(nameof(DataEntry));
            }
        }

        // ---------------------------------------------------------------------------
        //                                METHODS
        // ---------------------------------------------------------------------------

        public override void OnCurrentCellChanged(object sender) {
            // Handles a cell change in the property grid by matching the sender's type and key.
            base.OnCurrentCellChanged(sender);

            // The ColorRangeProperty and CheckBoxPropertyKeyValuePair checks sit inside this one,
            // so those senders are only handled when they are also PnDKeyValuePair instances.
            if (sender is PnDKeyValuePair keyValuePair) {
                if (DataEntry is ObjectDictionaryColorRangeDataEntry entry) {

                    if (sender is ColorRangeProperty colorRangeProperty) {
                        // The edited color text is parsed into the entry's DefaultColor.
                        if (colorRangeProperty.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultColor)) {
                            // The color is read from the row's text through the HTML color string
                            // converter used elsewhere in this class.
                            entry.DefaultColor = ColorHtmlStringConverter.ConvertColorFromString(colorRangeProperty.Value);
                            // First throws InvalidOperationException when no row has this key;
                            // RefreshProjectProperties creates that row.
                            ModuleEntry.Properties.First(el => el.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultColor)).Value = colorRangeProperty.Value;
                        }
                    } else {
                        if (sender is CheckBoxPropertyKeyValuePair checkBoxPropertyKeyValuePair) {
                            if (checkBoxPropertyKeyValuePair.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeIsListSwitch)) {
                                // Boolean.Parse accepts only "True" or "False" (case is ignored);
                                // any other text throws FormatException.
                                entry.IsListRange = Boolean.Parse(checkBoxPropertyKeyValuePair.Value);
                                ModuleEntry.Properties.First(el => el.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeIsListSwitch)).Value = checkBoxPropertyKeyValuePair.Value;
                            }
                        } else {
                            // Plain rows only affect the entry when they carry the default text
                            // key.
                            if (keyValuePair.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultText)) {
                                entry.DefaultText = keyValuePair.Value;
                                ModuleEntry.Properties.First(el => el.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultText)).Value = keyValuePair.Value;
                            }
                        }
                    }

                    // Runs after any of the edits above, so a new default color or text is shown
                    // right away when no range matches.
                    UpdateColorRangeSettings(entry);
                }
            }

            // Rebuilds the grid rows even when the sender was not a key/value row.
            RefreshProjectProperties();

        }

        /// <summary>
        /// Rebuilds the base rows and then adapts them for color ranges.
        /// </summary>
        public override void RefreshProjectProperties() {

            // The base rows are built first; the range row is then taken out and the color range
            // rows are added.
            base.RefreshProjectProperties();

            // remove Max/Min Panel on Properties Grid Table View
            ModuleEntry.Properties.Remove(ModuleEntry.Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.ObjectDictionaryRange)));

            // Passed in this order, the new color, button and switch rows are appended in that
            // order. DefaultColor.Name is passed for the color key, but UpdatePropertyValueByKey
            // does not use that value.
            if(DataEntry is ObjectDictionaryColorRangeDataEntry entry) {

                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultText), entry.DefaultText);
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeDefaultColor), entry.DefaultColor.Name);
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeListItemsButton), Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___);
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ObjectDictionaryColorRangeIsListSwitch), entry.IsListRange.ToString());
            }
        }

        /// <summary>
        /// Does nothing.
        /// </summary>
        public void UpdateUserSelection() {
            // ** NOOP **
        }



    }

}
