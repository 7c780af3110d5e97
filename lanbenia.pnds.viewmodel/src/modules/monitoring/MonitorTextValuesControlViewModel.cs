/*
 * Shows the list text that matches a monitored value's last read value. When the module's data
 * entry is an object dictionary element, the constructor replaces it with a list data entry
 * carrying the same ID and seeds the text from the last read value. Each later LastReadValue
 * change looks up a list item by key and falls back to the illegal-value text.
 * RefreshProjectProperties runs at construction and after every current-cell change, keeping an
 * edit-list button property and removing the enable-button binding path property.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Windows.Input;
using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;
using Microsoft.Extensions.DependencyInjection;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.operations;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.techbase.general;
using lanbenia.techbase.interfaces;
using lanbenia.wpfbase.commands;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.ioc;

namespace lanbenia.pnds.viewmodel.modules.monitoring
{
	public class MonitorTextValuesControlViewModel : ActualBaseControlsViewModel, IDialogRequestClose
	{
		private const string UNKNOWN = "Unknown";
		private readonly IDialogService _dialogService;

		private string _textValueFromList = Resources.ucDropDown_IllegalValue;

		private string _toolTipActualValue = string.Empty;

		private string _tooltipText = string.Empty;

		public MonitorTextValuesControlViewModel(ModuleEntry moduleEntry)
			: base(moduleEntry)
		{
			// Only object dictionary elements are replaced; any other data entry is kept and the
			// text stays at the illegal-value default.
			if (moduleEntry.DataEntry is IObjectDictionaryElement { } objectDictionaryElement)
			{
				// Detaches the handler from the current data entry before the module entry is
				// given the new list entry.
				DataEntry.PropertyChanged -= OnDataEntryPropertyChanged;
				var dataEntry = CreateObjectDictionaryListDataEntry(objectDictionaryElement);
				dataEntry.SetID(objectDictionaryElement.ID);
				moduleEntry.DataEntry = dataEntry;
				ModuleEntry = moduleEntry;
				_textValueFromList = GetLastReadValue();
			}
			_dialogService = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogService>();
			// Finishing the dialog raises CloseRequested with a positive result.
			FinishCommand = new ActionDlgCommand(_ => CloseRequested?.Invoke(this, new DialogCloseRequestEventArgs(true)));
			RefreshProjectProperties();
		}

		public ICommand FinishCommand { get; }

		public string TextValueFromList
		{
			get
			{
				return _textValueFromList;
			}
			set
			{
				if (_textValueFromList != value)
				{
					_textValueFromList = value;
					OnPropertyChanged(nameof(TextValueFromList));
				}
			}
		}
		public event EventHandler<DialogCloseRequestEventArgs>? CloseRequested;

		/// <summary>
		/// For the edit-items key, an existing button pair is forced to button type and the
		/// edit-list caption, and the passed value is ignored. A missing pair is added with the
		/// passed value. Other keys only reach the base call, which runs in every case.
		/// </summary>
		public override void UpdatePropertyValueByKey(string key, string value)
		{
			PnDKeyValuePair pnDKeyValuePair = ModuleEntry.Properties.FirstOrDefault(i => i.Key == key);
			if (pnDKeyValuePair != null)
			{
				var index = ModuleEntry.Properties.IndexOf(pnDKeyValuePair);
				if (key == EnumHelper.GetDescription(PropertiesType.EditItemsCellDataVariable))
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
				if (key == EnumHelper.GetDescription(PropertiesType.EditItemsCellDataVariable))
				{
					ModuleEntry.Properties.Add(new ButtonPropertyKeyValuePair()
					{
						Key = key,
						Value = value,
						PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Button)
					});
				}
			}
			base.UpdatePropertyValueByKey(key, value);
		}

		/// <summary>
		/// Recomputed from the current list text on every read, so raising a change for this
		/// property is enough to refresh it.
		/// </summary>
		public string ToolTipActualValue
		{
			get
			{
				_toolTipActualValue = GetTooltipForListDataEntry(_textValueFromList);
				return _toolTipActualValue;
			}
		}

		protected override void OnDataEntryPropertyChanged(object? sender, PropertyChangedEventArgs e)
		{
			base.OnDataEntryPropertyChanged(sender, e);
			if (e.PropertyName == "LastReadValue")
			{
				var dataEntry = DataEntry;
				if (dataEntry is ObjectDictionaryListDataEntry odListDataEntry)
				{
					PnDKeyValuePair? valueItem;
					// Numeric values are matched first by their decimal text and then by their
					// HEX_8, HEX_16 and HEX_32 texts. For example, a value of 10 whose list keys
					// are written in hex finds no decimal key, so it is matched by one of the hex
					// forms instead.
					if (ValueConverter.IsNumericDataType(DataEntry.ValueType))
					{
						var lastReadValue = odListDataEntry.LastReadValue;
						var ValueAsDEC = ValueConverter.FormatIntValue(lastReadValue, ODFormatEnum.DEC);
						valueItem = odListDataEntry.ListItems.FirstOrDefault(x => x.Key.Equals(ValueAsDEC));
						if (valueItem == null)
						{
							var ValueAsHEX2 = ValueConverter.FormatIntValue(lastReadValue, ODFormatEnum.HEX_8);
							var ValueAsHEX4 = ValueConverter.FormatIntValue(lastReadValue, ODFormatEnum.HEX_16);
							var ValueAsHEX8 = ValueConverter.FormatIntValue(lastReadValue, ODFormatEnum.HEX_32);
							valueItem = odListDataEntry.ListItems.FirstOrDefault(x => (x.Key.Equals(ValueAsHEX2) || x.Key.Equals(ValueAsHEX4) || x.Key.Equals(ValueAsHEX8)));
						}
					}
					else
					{
						// Non-numeric values are matched by exact string equality with the key.
						valueItem = odListDataEntry.ListItems.FirstOrDefault(x => x.Key.Equals(odListDataEntry.LastReadValueAsString));
					}

					if (valueItem != null)
					{
						TextValueFromList = valueItem.Value;
					}
					else
					{
						// When no key matches, the illegal-value text is shown rather than the
						// previous text.
						TextValueFromList = Resources.ucDropDown_IllegalValue;
					}
					// Raised after TextValueFromList changes so the tooltip is rebuilt from the
					// new text.
					OnPropertyChanged(nameof(ToolTipActualValue));
				}
			}
		}

		public string TooltipText
		{
			get
			{
				return _tooltipText;
			}
		}

		public override void OnCurrentCellChanged(object? sender)
		{
			base.OnCurrentCellChanged(sender);
			if (sender is PnDKeyValuePair pnDKeyValuePair)
			{
				if (EnumHelper.GetDescription(PropertiesType.BindingPath) == pnDKeyValuePair.Key ||
					EnumHelper.GetDescription(PropertiesType.BindingPath2) == pnDKeyValuePair.Key)
				{
					// A change notification for LastReadValue is raised on this view model only
					// when a binding path property is current and the entry is a list data entry.
					if (DataEntry is ObjectDictionaryListDataEntry)
					{
						OnPropertyChanged("LastReadValue");
					}
				}
			}
			RefreshProjectProperties();
		}

		public override void RefreshProjectProperties()
		{
			base.RefreshProjectProperties();
			UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.EditItemsCellDataVariable), lanbenia.pnds.viewmodel.Properties.Resources.BaseControlViewModel_editItemsButtonCaption_Edit_List___);
			// Removes the first property with the enable-button binding path key, if one exists.
			ModuleEntry.Properties.Remove(ModuleEntry.Properties.FirstOrDefault(x => x.Key == EnumHelper.GetDescription(PropertiesType.EnableButtonBindingPath)));
		}
	}
}
