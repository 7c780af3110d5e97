/*
 * Builds a Plug and Drive project from a list of OD items. Each item is first turned into a typed
 * data entry according to its data type, and items with an unsupported type or unparsable value
 * text are dropped. The rest are cut into batches of at most nine, and each batch becomes one
 * module of the device's system. A module holds an "OD Items" group with a single memo listing the
 * batch and a "Differences" group with one decimal textbox per item. CreateProject is the public
 * entry point, and AddModule builds each module using CreateMemoText and CreateEntryName.
 * OdMonitorItem is the input record that carries index, sub-index, type, default text and current
 * value text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using lanbenia.pnds.model;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.core;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.moduleentries;
using Serilog;

namespace lanbenia.pnds.service.tree
{
    /// <summary>
    /// Represents a single OD entry to be shown in OD Monitor.
    /// Can be used as a general OD item representation with optional compare details.
    /// </summary>
    public class OdMonitorItem
    {
        /// <summary>
        /// OD Index.
        /// </summary>
        public ushort Index { get; set; }

        /// <summary>
        /// OD Sub-Index.
        /// </summary>
        public byte SubIndex { get; set; }

        /// <summary>
        /// Optional entry description.
        /// </summary>
        public string Description { get; set; } = string.Empty;

        /// <summary>
        /// OD data type (e.g. U32, I16).
        /// </summary>
        public ObjectEntryDataType DataType { get; set; }

        /// <summary>
        /// Default value from OD.xml as raw text.
        /// </summary>
        public string DefaultValue { get; set; } = string.Empty;

        /// <summary>
        /// Optional current OD value as raw text.
        /// </summary>
        public string Value { get; set; }

        /// <summary>
        /// Indicates whether information was not found in OD.xml (e.g. default value missing).
        /// </summary>
        public bool IsDefaultValueMissing { get; set; }
    }

    /// <summary>
    /// Create a PnD (Plug and Drive) project from OD items.
    /// Items are distributed over full modules with up to 9 getter/setter textboxes per module.
    /// </summary>
    public static class ProjectCreator
    {
        /// <summary>
        /// Batch size passed to Chunk; for example 20 usable items give modules of 9, 9 and 2
        /// textboxes.
        /// </summary>
        public const int MaxTextBoxesPerModule = 9;
        /// <summary>
        /// Base module name, suffixed with " 1", " 2" and so on when more than one module is
        /// created.
        /// </summary>
        private const string ModuleName = "OD Monitor";
        private const string OdItemsGroupName = "OD Items";
        private const string DifferencesGroupName = "Differences";
        /// <summary>
        /// Memo text for a module without items, which can only be the single empty module
        /// CreateProject adds when no item survives conversion.
        /// </summary>
        private const string NoDifferencesText = "No differences";

        /// <summary>
        /// Create PnD project from a list of OD entries.
        /// </summary>
        /// <param name="odItems">List of OD entries to include.</param>
        /// <param name="projectName">Name of new project.</param>
        /// <param name="deviceName">Name of device.</param>
        /// <returns>Created <see cref="PnDProject"/>.</returns>
        public static PnDProject CreateProject(List<OdMonitorItem> odItems, string projectName, string deviceName)
        {
            // Invalid arguments give null instead of an exception, so callers must check the
            // result.
            if (odItems == null) return null;
            if (string.IsNullOrWhiteSpace(projectName)) return null;
            if (string.IsNullOrWhiteSpace(deviceName)) return null;

            PnDSystem pndSystem = new PnDSystem()
            {
                Name = deviceName
            };

            PnDProject pndProject = new PnDProject()
            {
                Name = projectName,
                CreationDate = DateTime.Now,
                PnDVersion = AppConfig.Version,
                ShowCurrentValues = true
            };

            pndProject.AddSystem(pndSystem);

            // Each item is converted once and kept paired with its entry so later steps can name
            // the textbox and write the memo; pairs whose entry is null are dropped here, so those
            // items appear neither in a memo nor as a textbox.
            List<(OdMonitorItem item, DataEntryBase dataEntry)> processedItems = odItems
                .Select(item => (item, dataEntry: CreateDataEntry(item)))
                .Where(obj => obj.dataEntry != null)
                .ToList();

            // Chunk keeps input order and only the last batch can be shorter than nine.
            List<(OdMonitorItem item, DataEntryBase dataEntry)[]> moduleBatches = processedItems
                .Chunk(MaxTextBoxesPerModule)
                .ToList();

            // With no usable item this single empty batch still yields one module, whose memo then
            // reads "No differences".
            if (moduleBatches.Count == 0)
            {
                moduleBatches.Add(Array.Empty<(OdMonitorItem item, DataEntryBase dataEntry)>());
            }

            for (int i = 0; i < moduleBatches.Count; i++)
            {
                // One batch gives plain "OD Monitor"; three batches give "OD Monitor 1", "OD
                // Monitor 2" and "OD Monitor 3".
                string moduleName = moduleBatches.Count == 1
                    ? ModuleName
                    : $"{ModuleName} {i + 1}";

                AddModule(pndSystem, moduleName, moduleBatches[i]);
            }

            return pndProject;
        }

        /// <summary>
        /// Creates one module for a batch: the memo goes into the first group, and each pair's data
        /// entry is named, typed and wrapped in a textbox in the second group.
        /// </summary>
        private static void AddModule(PnDSystem pndSystem, string moduleName, (OdMonitorItem item, DataEntryBase dataEntry)[] moduleItems)
        {
            PnDPropertiesGroup pndGroup = new PnDPropertiesGroup()
            {
                Name = OdItemsGroupName
            };

            PnDPropertiesGroup differenceGroup = new PnDPropertiesGroup()
            {
                Name = DifferencesGroupName
            };

            PnDModule pndModule = new PnDModule()
            {
                Name = moduleName
            };

            pndModule.AddGroup(pndGroup);
            pndModule.AddGroup(differenceGroup);

            pndSystem.AddModule(pndModule);

            // The memo lists only this batch's items, so each module describes exactly the
            // textboxes it holds.
            string memoText = CreateMemoText(moduleItems.Select(obj => obj.item));
            MemoTextModuleEntry memoTextModuleEntry = new MemoTextModuleEntry();
            // DataEntry is used on the next line, so the default entries are created first.
            memoTextModuleEntry.CreateDefaultDataEntries();
            memoTextModuleEntry.DataEntry.SetValueFromString(memoText, ODFormatEnum.HEX_32);
            pndGroup.AddModuleEntry(memoTextModuleEntry);

            foreach ((OdMonitorItem item, DataEntryBase dataEntry) moduleItem in moduleItems)
            {
                OdMonitorItem item = moduleItem.item;
                DataEntryBase dataEntry = moduleItem.dataEntry;

                // The same name is given to the data entry and to its textbox, and the entry takes
                // the item's OD data type.
                string entryName = CreateEntryName(item);
                dataEntry.Name = entryName;
                dataEntry.ValueType = item.DataType;

                // Textboxes show values in decimal, matching the base-10 parsing in
                // CreateDataEntry.
                ModuleEntry moduleEntry = new ModuleEntry()
                {
                    Type = ModuleEntryType.TextBox,
                    ODFormat = "DEC",
                    Name = entryName,
                    DataEntry = dataEntry
                };
                differenceGroup.AddModuleEntry(moduleEntry);
            }
        }

        private static string CreateEntryName(OdMonitorItem item)
        {
            // Index 0x6040, sub-index 0 and description "Controlword" give "0x6040:0x00
            // (Controlword)"; a blank or whitespace-only description leaves just "0x6040:0x00".
            string baseName = $"0x{item.Index:X4}:0x{item.SubIndex:X2}";
            if (!string.IsNullOrWhiteSpace(item.Description))
            {
                baseName += " (" + item.Description + ")";
            }
            return baseName;
        }

        private static string CreateMemoText(IEnumerable<OdMonitorItem> items)
        {
            List<string> lines = items
                .Select(item =>
                {
                    // Same index prefix as the entry name, but the description follows after a
                    // space without parentheses.
                    string line = $"0x{item.Index:X4}:0x{item.SubIndex:X2}";
                    if (!string.IsNullOrWhiteSpace(item.Description))
                    {
                        line += " " + item.Description;
                    }

                    // A U16 item with default "0" and the missing flag set yields "0x6040:0x00
                    // Controlword | U16 | default value: 0 (not defined in OD.xml)".
                    string missing = item.IsDefaultValueMissing ? " (not defined in OD.xml)" : string.Empty;
                    return $"{line} | {item.DataType} | default value: {item.DefaultValue}{missing}";
                })
                .ToList();

            // Lines are joined with the platform newline; an empty batch gives the fixed "No
            // differences" text.
            return lines.Count == 0 ? NoDifferencesText : string.Join(Environment.NewLine, lines);
        }

        /// <summary>
        /// Picks the generic entry type matching the OD data type and parses Value as base-10 text
        /// into it; unsupported types and failed parses both log a warning and return null, which
        /// drops the item.
        /// </summary>
        private static DataEntryBase CreateDataEntry(OdMonitorItem differenceItem)
        {
            try
            {
                switch (differenceItem.DataType)
                {
                    // OCTET_STRING
                    // VISIBLE_STRING
                    case ObjectEntryDataType.OS:
                    // String types take Value as it is, null included.
                    case ObjectEntryDataType.VS:
                        return new ObjectDictionaryDataEntry<string>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = differenceItem.Value
                        };

                    // BYTE
                    // UNSIGNED8
                    case ObjectEntryDataType.U8:
                    // BOOLEAN shares the byte entry, so its value must be decimal text such as "0"
                    // or "1"; "True" throws FormatException and the item is dropped.
                    case ObjectEntryDataType.BOOLEAN:
                        return new ObjectDictionaryDataEntry<byte>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToByte(differenceItem.Value, 10)
                        };

                    // INTEGER8
                    case ObjectEntryDataType.I8:
                        // Values outside -128..127, such as "200", throw OverflowException and are
                        // caught below.
                        return new ObjectDictionaryDataEntry<sbyte>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToSByte(differenceItem.Value, 10)
                        };

                    // SHORT
                    // INTEGER16
                    case ObjectEntryDataType.I16:
                        return new ObjectDictionaryDataEntry<short>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToInt16(differenceItem.Value, 10)
                        };

                    // WORD
                    // UNSIGNED16
                    // UNSIGNED_FLOATINGPOINT_STRUCTURE
                    case ObjectEntryDataType.U16:
                        // Negative text such as "-1" throws OverflowException for this unsigned
                        // type.
                        return new ObjectDictionaryDataEntry<ushort>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToUInt16(differenceItem.Value, 10)
                        };

                    // INTEGER
                    // INTEGER32
                    case ObjectEntryDataType.I32:
                        return new ObjectDictionaryDataEntry<int>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToInt32(differenceItem.Value, 10)
                        };

                    // UNSIGNED
                    // DOUBLEWORD
                    // UNSIGNED32
                    case ObjectEntryDataType.U32:
                        // Accepts 0..4294967295; anything outside that range throws
                        // OverflowException.
                        return new ObjectDictionaryDataEntry<uint>()
                        {
                            Index = differenceItem.Index,
                            SubIndex = differenceItem.SubIndex,
                            Value = Convert.ToUInt32(differenceItem.Value, 10)
                        };

                    // Any data type not listed above is logged with its index and sub-index and
                    // yields no entry.
                    default:
                        {
                            Log.Warning("OD Monitor Compare: Unsupported OD data type '{DataType}' for {Index:X4}:{SubIndex:X2}.",
                                differenceItem.DataType,
                                differenceItem.Index,
                                differenceItem.SubIndex);

                            return null;
                        }
                }
            }
            catch (Exception exc) when (exc is FormatException ||
                                        exc is OverflowException ||
                                        exc is ArgumentException)
            {
                // Only these three exception kinds are caught; any other exception propagates out
                // of CreateProject.
                Log.Warning(exc, "OD Monitor Compare: Cannot set target value of TextBox control");
                return null;
            }
        }
    }
}
