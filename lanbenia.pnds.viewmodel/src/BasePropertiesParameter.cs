/*
 * Abstract base view model that keeps a module entry's list of typed key/value property rows in
 * step with its data entry, and carries grid edits back into that data. RefreshProjectProperties
 * pushes the current ModuleEntry and DataEntry values through UpdatePropertyValueByKey. That
 * method either rewrites the row with the matching key, sometimes swapping it for a freshly typed
 * row at the same position, or appends a new typed row through AddPropertyValueByKey.
 * OnCurrentCellChanged goes the other way: it copies an edited value into Properties, calls the
 * two virtual hooks, and writes access-role changes back to both entries. ModuleEntry and
 * DataEntry must be set before any refresh, and edits set project.HasChanged.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.Drawing.Design;
using System.Collections.ObjectModel;
using Microsoft.Extensions.DependencyInjection;
using CommunityToolkit.Mvvm.Messaging;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.project;
using lanbenia.pnds.service.help;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.shared;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.viewmodel.messages;
using lanbenia.pnds.viewmodel.parameters.single;
using lanbenia.techbase.general;
using lanbenia.wpfbase.ioc;
using lanbenia.wpfbase.dialogs;
using lanbenia.wpfbase.messages.galasoft;
using lanbenia.pnds.viewmodel.modules;

namespace lanbenia.pnds.viewmodel
{
    /// <summary>
    /// Subclasses plug in through HandlePropertyTypeChange and OnAfterCellChanged, and can use
    /// OnChangeODEntry to apply index and subindex edits.
    /// </summary>
    public abstract class BasePropertiesParameter : BaseErrorWarningReporterViewModel, IPropertiesParameter
    {
        #region Protected Member

        /// <summary>
        /// All four services are resolved from the global provider while the object is being
        /// constructed. GetRequiredService throws if a service is not registered, so construction
        /// fails rather than leaving a null field.
        /// </summary>
        protected readonly IProjectService project = IocHandler.Instance.ServiceProvider.GetRequiredService<IProjectService>();
        protected readonly IUCPropertiesTypeService _ucPropertiesTypeService = IocHandler.Instance.ServiceProvider.GetRequiredService<IUCPropertiesTypeService>();
        protected readonly IHelpService helpService = IocHandler.Instance.ServiceProvider.GetRequiredService<IHelpService>();
        protected readonly IDialogMessage wpfDialog = IocHandler.Instance.ServiceProvider.GetRequiredService<IDialogMessage>();
        #endregion


        #region Public Properties
        /// <summary>
        /// OnCurrentCellChanged looks rows up here by case-insensitive key. This collection is
        /// separate from ModuleEntry.Properties, which the refresh and add methods fill.
        /// </summary>
        public virtual ObservableCollection<PnDKeyValuePair> Properties { get; set; }
        public virtual ModuleEntry ModuleEntry { get; set; }
        public virtual DataEntryBase DataEntry { get; set; }
        /// <summary>
        /// Used as the enabled state of the value-type combo row, both when that row is created and
        /// each time it is refreshed.
        /// </summary>
        public virtual bool IsPropertyEnabled { get; set; }
        #endregion


        #region Protected Methods

        /// <summary>
        /// Hook target. Nachkommen implementieren PropertyType-spezifische Reaktionen.
        /// </summary>
        protected virtual void HandlePropertyTypeChange(
            PropertiesType propertiesType,
            PnDKeyValuePair pndKeyValuePair)
        { 
        }

        /// <summary>
        /// Hook target nach einer Zelländerung.
        /// </summary>
        protected virtual void OnAfterCellChanged(PnDKeyValuePair pndKeyValuePair)
        {
        }

        /// <summary>
        /// Returns true only when an index or subindex row holds a value that differs from the
        /// object dictionary element and has been written to it. Other row types, unparsable keys,
        /// and data entries that are not IObjectDictionaryElement all give false with nothing
        /// changed.
        /// </summary>
        protected bool OnChangeODEntry(PnDKeyValuePair targetKeyValue)
        {
            var propertyType = _ucPropertiesTypeService.ParsePropertyTypeDescription(targetKeyValue);
            if (propertyType is null)
                return false;
            // This check comes before the DataEntry type test, so rows of other types exit without
            // touching the entry.
            if (propertyType.Value != PropertiesType.OD_Format_Index && propertyType.Value != PropertiesType.OD_Format_SubIndex)
                return false;
            if (DataEntry is not IObjectDictionaryElement pnDObject)
                return false;
            // Starts false, so an unchanged value or the unreachable default branch reports no
            // change.
            var hasChanged = false;
            switch (propertyType.Value)
            {
                case PropertiesType.OD_Format_Index:
                    // The text is read as hexadecimal: "1A00" gives 6656. A null value gives 0,
                    // and non-hex text throws FormatException. In an unchecked context the cast
                    // keeps only the low 16 bits, so "1FFFF" (131071) becomes 65535.
                    var index = (ushort)Convert.ToInt32(targetKeyValue.Value, 16);
                    if (index != pnDObject.Index)
                    {
                        pnDObject.Index = index;
                        hasChanged = true;
                    }
                    break;
                case PropertiesType.OD_Format_SubIndex:
                    // Same hex parsing as for the index, but the byte cast keeps only the low 8
                    // bits: "1FF" (511) becomes 255.
                    var subIndex = (byte)Convert.ToInt32(targetKeyValue.Value, 16);
                    if (subIndex != pnDObject.SubIndex)
                    {
                        pnDObject.SubIndex = subIndex;
                        hasChanged = true;
                    }
                    break;
                default:
                    break;
            }
            return hasChanged;
        }

        /// <summary>
        /// Die Projekteigenschaften im Properties-Element des ViewModels werden an die Projektkonfiguration angepasst.
        /// </summary>
        public virtual void RefreshProjectProperties()
        {
            // The null-forgiving operators only silence the compiler; a null ModuleEntry or
            // DataEntry throws here. On the first refresh, rows are appended in the order of these
            // calls, so this order fixes the row order in the grid.
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Description), ModuleEntry!.Description);
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.Name), DataEntry!.Name);
            // Index and subindex rows exist only for object dictionary elements and are shown as
            // hex strings. For other entries these rows are neither created nor updated.
            if (DataEntry is IObjectDictionaryElement pnDObject)
            {
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.OD_Format_Index), pnDObject.IndexAsHex.ToString());
                UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.OD_Format_SubIndex), pnDObject.SubindexAsHex.ToString());
            }
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.OD_Format), ModuleEntry.ODFormat);
            // The value type is shown as its enum text. Once the row exists, it is only rewritten
            // if it is already a combo box row.
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.OD_ValueType), DataEntry.ValueType.ToString());
            // When no help row exists yet, the add path ignores this value and generates a new
            // help index instead. Later refreshes overwrite the value through the default branch.
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.HelpIndex), ModuleEntry.HelpTopicIndex);
            // A bool's ToString gives "True" or "False", which becomes the check box row's value.
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.AutoRefresh), ModuleEntry.AutoRefresh.ToString());
            // The shown value is the role's description text, while the choices the row offers are
            // the UserRoles member names.
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.ReadAccessibility), EnumHelper.GetDescription(ModuleEntry.Accessibility));
            UpdatePropertyValueByKey(EnumHelper.GetDescription(PropertiesType.WriteAccessibility), EnumHelper.GetDescription(ModuleEntry.Editability));
        }

        /// <summary>
        /// Aktualisiert den Value eines KeyValuePair durch ein Key-Suche
        /// </summary>
        public virtual void UpdatePropertyValueByKey(string key, string value)
        {
            // String == is an exact, case-sensitive comparison, and only the first row with that
            // key is used. If there are duplicates, the later rows are never updated.
            PnDKeyValuePair? pnDKeyValuePair = ModuleEntry.Properties.FirstOrDefault((PnDKeyValuePair i) => i.Key == key);
            if (pnDKeyValuePair != null)
            {
                UpdateExistingPropertyValueByKey(key, value, pnDKeyValuePair);
                return;
            }
            AddPropertyValueByKey(key, value);
        }

        /// <summary>
        /// Eventhandler für die Zelländerung im PropertiesElement.
        /// </summary>
        public virtual void OnCurrentCellChanged(object sender)
        {
            // When the sender cannot be parsed into a row, this whole block is skipped, but the
            // access-role checks below still run.
            PnDKeyValuePair? targetKeyValue = _ucPropertiesTypeService.ParseTargetKeyValue(sender);
            if (targetKeyValue != null)
            {
                // Update Properties-Container (Quell-of-Truth fuer UI-Anzeige).
                PnDKeyValuePair? source = this.Properties.FirstOrDefault(item =>
                    item.Key.Equals(targetKeyValue.Key, StringComparison.OrdinalIgnoreCase));
                // The project is only marked changed when Properties holds a row with that key;
                // the hooks below run either way.
                if (source != null)
                {
                    source.Value = targetKeyValue.Value;
                    project.HasChanged = true;
                }
                // PropertyType-spezifische Hook (Subklassen reagieren).
                var type = _ucPropertiesTypeService.ParsePropertyTypeDescription(targetKeyValue);
                // The type hook only runs for rows whose key maps to a PropertiesType.
                if (type != null)
                {
                    HandlePropertyTypeChange(type.Value, targetKeyValue);
                }
                // Runs for every parsed row, after the type-specific hook.
                OnAfterCellChanged(targetKeyValue);
            }
            // This block reads the sender itself, not the parsed row. An edit is acted on only
            // when the new text differs from the description of the role currently stored.
            if (sender is PnDKeyValuePair senderPnd)
            {
                if (EnumHelper.GetDescription(PropertiesType.ReadAccessibility) == senderPnd.Key && EnumHelper.GetDescription(this.DataEntry.Accessibility) != senderPnd.Value)
                {
                    // Enum.Parse expects a UserRoles member name, matched case-sensitively, and
                    // throws ArgumentException for any other text. The parsed role is copied to
                    // ModuleEntry so both entries hold the same value.
                    this.DataEntry.Accessibility = Enum.Parse<UserRoles>(senderPnd.Value);
                    this.ModuleEntry.Accessibility = this.DataEntry.Accessibility;
                    project.HasChanged = true;
                    // Returning here means one call handles at most one role change, and the read
                    // role is checked first.
                    return;
                }
                if (EnumHelper.GetDescription(PropertiesType.WriteAccessibility) == senderPnd.Key && EnumHelper.GetDescription(this.DataEntry.Editability) != senderPnd.Value)
                {
                    this.DataEntry.Editability = Enum.Parse<UserRoles>(senderPnd.Value);
                    this.ModuleEntry.Editability = this.DataEntry.Editability;
                    project.HasChanged = true;
                    return;
                }
            }
        }

        #endregion


        #region Private Methods

        /// <summary>
        /// Each case compares the key with a PropertiesType description. Rows are only ever changed
        /// or replaced at the index where they were found, so their position in the list stays the
        /// same.
        /// </summary>
        private void UpdateExistingPropertyValueByKey(string key, string value, PnDKeyValuePair foundKeyValuePair)
        {
            switch (key)
            {
                case var _ when key == EnumHelper.GetDescription(PropertiesType.OD_ValueType):
                    // IndexOf gets the position of the row found by the caller, so this type test
                    // checks that same row. If that row is not a combo box, the break below leaves
                    // it unchanged.
                    if (ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] is ComboBoxPropertyKeyValuePair comboBoxPropertyKeyValuePair)
                    {
                        comboBoxPropertyKeyValuePair.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox);
                        comboBoxPropertyKeyValuePair.IsControlEnabled = IsPropertyEnabled;
                        comboBoxPropertyKeyValuePair.Value = value;
                        return;
                    }
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.Name):
                    // On every refresh, the name row is replaced by a new read-only text box row,
                    // even if one was already there. Any reference to the old row object no longer
                    // points into the list.
                    ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] = new TextBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Textbox),
                        IsControlEnabled = true,
                        IsControlReadOnly = true
                    };
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.OD_Format):
                    // An existing format combo box keeps its identity; its options are rebuilt
                    // from the ODFormatEnum names and its value is set.
                    if (ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] is ComboBoxPropertyKeyValuePair cb)
                    {
                        cb.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox);
                        cb.PropertyValue = Enum.GetNames(typeof(ODFormatEnum)).ToList();
                        cb.IsControlEnabled = true;
                        cb.Value = value;
                        break;
                    }
                    // When the format row is not yet a combo box, it is replaced by one preset to
                    // DEC, and the value passed in is not used.
                    ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] = new ComboBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = EnumHelper.GetDescription(ODFormatEnum.DEC),
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox),
                        PropertyValue = Enum.GetNames(typeof(ODFormatEnum)).ToList(),
                        IsControlEnabled = true
                    };
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.AutoRefresh):
                    // The value is written only when the row is already a check box row; any other
                    // row type is left as it is.
                    if (ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] is CheckBoxPropertyKeyValuePair cp)
                    {
                        cp.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Checkbox);
                        cp.Value = value;
                        break;
                    }
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.ReadAccessibility) || key == EnumHelper.GetDescription(PropertiesType.WriteAccessibility):
                    // Read and write access share this branch; the combo options are rebuilt from
                    // the UserRoles names on each refresh.
                    if (ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)] is ComboBoxPropertyKeyValuePair co)
                    {
                        co.PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox);
                        co.PropertyValue = Enum.GetNames(typeof(UserRoles)).ToList();
                        co.IsControlEnabled = true;
                        co.Value = value;
                        break;
                    }
                    break;
                default:
                    // Rows with no special handling, such as description, index, subindex and help
                    // index, only get their value overwritten; their row type stays as it is.
                    ModuleEntry.Properties[ModuleEntry.Properties.IndexOf(foundKeyValuePair)].Value = value;
                    break;
            }
        }

        /// <summary>
        /// Builds a row whose type matches the key and appends it to the end of
        /// ModuleEntry.Properties. The local list variable is reused for both the value-type
        /// options and the role options.
        /// </summary>
        private void AddPropertyValueByKey(string key, string value)
        {
            List<string> supportedOdTypesStringList;
            switch (key)
            {
                case var _ when key == EnumHelper.GetDescription(PropertiesType.OD_ValueType):
                    // The value-type options come from PnDGeneral, not from an enum.
                    supportedOdTypesStringList = PnDGeneral.GetSupportedOdTypesStringList();
                    this.ModuleEntry!.Properties.Add(new ComboBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox),
                        PropertyValue = supportedOdTypesStringList,
                        IsControlEnabled = IsPropertyEnabled
                    });
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.Name):
                    // Same read-only, enabled text box that the update path uses, so a new name
                    // row and a refreshed one look alike.
                    this.ModuleEntry!.Properties.Add(new TextBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Textbox),
                        IsControlEnabled = true,
                        IsControlReadOnly = true
                    });

                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.OD_Format):
                    this.ModuleEntry!.Properties.Add(new ComboBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox),
                        PropertyValue = Enum.GetNames(typeof(ODFormatEnum)).ToList(),
                        IsControlEnabled = true
                    });
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.AutoRefresh):
                    this.ModuleEntry!.Properties.Add(new CheckBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Checkbox)
                    });
                    break;
                case var _ when key == EnumHelper.GetDescription(PropertiesType.ReadAccessibility) || key == EnumHelper.GetDescription(PropertiesType.WriteAccessibility):
                    supportedOdTypesStringList = Enum.GetNames(typeof(UserRoles)).ToList();
                    this.ModuleEntry!.Properties.Add(new ComboBoxPropertyKeyValuePair
                    {
                        Key = key,
                        Value = value,
                        PropertyType = EnumHelper.GetDescription(PropertyTypeEnum.Combobox),
                        PropertyValue = supportedOdTypesStringList,
                        IsControlEnabled = true
                    });
                    break;
                // The help value passed in is ignored; a new help index is generated and used
                // instead.
                case var _ when key == EnumHelper.GetDescription(PropertiesType.HelpIndex):
                    {
                        // Im Nebenwert die zu verwaltende Hilfedatei setzen.
                        var _helpName = this.ModuleEntry.CreateHelpIndex();
                        this.ModuleEntry!.Properties.Add(new PnDKeyValuePair { Key = key, Value = _helpName });
                        // The generated name is stored on ModuleEntry as well, so
                        // RefreshProjectProperties passes the same name on the next call, which
                        // then only updates the existing row.
                        this.ModuleEntry!.HelpTopicIndex = _helpName;

                        if (helpService.AutoRefreshHelp)
                        {
                            // Beim Wechsel auf eine Parameter-Selektion wird die Hilfe automatisch nachgeladen.
                            WeakReferenceMessenger.Default.Send<NotificationMessage<string>>(new NotificationMessage<string>(_helpName, "ShowHelpByIndex"));
                        }
                        break;
                    }
                default:
                    // Keys without a special case, such as description, index and subindex, get an
                    // untyped plain row.
                    this.ModuleEntry!.Properties.Add(new PnDKeyValuePair
                    {
                        Key = key,
                        Value = value
                    });
                    break;
            }
        }

        #endregion


        #region Override Methods

        /// <summary>
        /// The base class detaches first. The message then goes out through the shared default
        /// messenger, with this instance as its payload.
        /// </summary>
        public override void Detach()
        {
            base.Detach();
            // Remove Message Handling, only handle when control is visible
            WeakReferenceMessenger.Default.Send(new RemoveUserControlMessage(this));
        }

        #endregion

        
    }
}
