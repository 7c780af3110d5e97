/*
 * Backs a read-only parameter whose raw object dictionary value is shown as the text of a matching
 * key-value list entry. When the module's data entry is an object dictionary element, the
 * constructor swaps it for a list-aware entry with the same ID and seeds the display text. After
 * that, each LastReadValue change re-resolves both the text and the tooltip. Refreshing the
 * properties keeps an edit-list button property and drops the default-value property, and
 * FinishCommand raises the dialog close request.
 */
using System;
using System.Linq;
using System.Windows.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.application.areas.navigation;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.parameters.single
{
    public class UCReadOnlyKeyValueListViewModel : UCBaseOdViewModel, IDialogRequestClose
    {
        /// <summary>
        /// Initial display text; it stays in place when the data entry is not an object dictionary
        /// element, until a LastReadValue change arrives.
        /// </summary>
        private const string UNKNOWN = "Unknown";
        private readonly IDialogService dialogService;
        private string textValueFromList = UNKNOWN;
        private string _tooltipText = string.Empty;

        public UCReadOnlyKeyValueListViewModel(ModuleEntry moduleEntry, ModuleEntryTreeViewModel parentViewModel) :
            base(moduleEntry, parentViewModel)
        {
            // Only object dictionary elements are wrapped; any other entry type keeps its original
            // data entry.
            var objectDictionaryElement = moduleEntry.DataEntry as IObjectDictionaryElement;
            if (objectDictionaryElement != null)
            {
                // Detaches the change handler from the entry that is about to be replaced, so the
                // old entry no longer pushes updates into this view model.
                DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;
                var objectDictionaryListDataEntry = CreateObjectDictionaryListDataEntry(objectDictionaryElement);
                // The replacement copies the element's ID so it still addresses the same object
                // dictionary entry.
                objectDictionaryListDataEntry.SetID(objectDictionaryElement.ID);
                moduleEntry.DataEntry = objectDictionaryListDataEntry;
                ModuleEntry = moduleEntry;
                // Seeds the text from the last read value, so the view shows a value before any
                // change event fires.
                textValueFromList = GetLastReadValue();
            }

            dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
            // Finishing only raises CloseRequested with true; nothing here closes a window
            // directly.
            FinishCommand = new ActionDlgCommand(_ => { CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true)); });
            // Runs once at construction, so the property list has the edit-list button and lacks
            // the default-value entry from the start.
            RefreshProjectProperties();
        }

        public event EventHandler<DialogCloseRequestEventArgs> CloseRequested;

        public string TextValueFromList
        {
            get => textValueFromList;
            set
            {
                if (textValueFromList != value)
                {
                    textValueFromList = value;
                    OnPropertyChanged(nameof(TextValueFromList));
                }
            }
        }

        public ICommand FinishCommand { get; }

        /// <summary>
        /// For the key-value list key, an existing button pair is reset to the edit-list caption
        /// whatever value is passed, while a missing pair is added with the passed value. Other
        /// keys go straight to the base, and the base call runs in every case.
        /// </summary>
        public override void UpdatePropertyValueByKey(string key, string value)
        {
            var foundKeyValuePair = ModuleEntry.Properties.FirstOrDefault(i => i.Key == key);
            if (foundKeyValuePair != null)
            {
                var index = ModuleEntry.Properties.IndexOf(foundKeyValuePair);
                if (key == PropertiesType.KeyValueList.GetDescription())
                    if (ModuleEntry.Properties[index] is ButtonPropertyKeyValuePair pair)
                    {
                        pair.PropertyType = PropertyTypeEnum.Button.GetDescription();
                        pair.Value = Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___;
                    }
            }
            else
            {
                if (key == PropertiesType.KeyValueList.GetDescription())
                    ModuleEntry.Properties.Add(new ButtonPropertyKeyValuePair
                    {
                        Key = key, Value = value,
                        PropertyType = PropertyTypeEnum.Button.GetDescription()
                    });
            }

            base.UpdatePropertyValueByKey(key, value);
        }

        protected override void OnDataEntryPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            base.OnDataEntryPropertyChanged(sender, e);
            // Only changes of the last read value touch the list text; other property changes are
            // left to the base handler.
            if (e.PropertyName == "LastReadValue")
            {
                // Tells bindings on DataEntry to re-read it, since its read value changed.
                OnPropertyChanged(nameof(DataEntry));
                var foundKeyValuePair = FindActualValueFromList();
                TextValueFromList = UpdateLastReadValue(foundKeyValuePair);
            }
        }

        /// <summary>
        /// Example: a read value that has a matching list pair shows that pair's Value and clears
        /// the tooltip, while a value with no pair shows the illegal-value text and a tooltip from
        /// GetIllegalValueTooltip.
        /// </summary>
        private string UpdateLastReadValue(PnDKeyValuePair foundKeyValuePair)
        {
            if (foundKeyValuePair != null)
            {
                TooltipText = string.Empty;
                return foundKeyValuePair.Value;
            }
            TooltipText = GetIllegalValueTooltip();
            return Resources.ucDropDown_IllegalValue;
        }

        public string TooltipText
        {
            get => _tooltipText;
            // Raises a change notification on every set, even when the text is unchanged.
            private set
            {
                _tooltipText = value;
                OnPropertyChanged(nameof(TooltipText));
            }
        }

        /// <summary>
        /// Runs after the base refresh, so the list button and the default-value removal apply on
        /// top of whatever the base set up.
        /// </summary>
        public override void RefreshProjectProperties()
        {
            base.RefreshProjectProperties();

            // eines model der einfachheit halber
            UpdatePropertyValueByKey(PropertiesType.KeyValueList.GetDescription(), Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___);

            // objectdictionaryentry muss immer einen defaultwert haben
            ModuleEntry.Properties.Remove(ModuleEntry.Properties.FirstOrDefault(x => x.Key == PropertiesType.DefaultValue.GetDescription()));
        }
    }
}
