/*
 * Collects the object dictionary entries marked as safe values in a PnDSystem, for reading or for
 * writing, and reports collisions among them as PnDConflict errors. For writing, bit-level entries
 * that share an index and subindex are merged into one TempBitListDataEntry. Fixed PDO placeholder
 * entries are added for each safe PdoMappingModuleEntry so that user values on those addresses
 * show up as collisions. Synthetic entries are tagged with Guid.Empty as their ID, and the later
 * pruning step relies on that tag. Module entries involved in a conflict get
 * PnDErrorType.Conflict, and that flag is cleared on every item at the start of each writing pass.
 */
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.comm;
using lanbenia.pnds.service.comm.objects;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using lanbenia.techbase.utils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.service.comm
{
    public class SafeValuesService : ISafeValuesService
    {
        /// <summary>
        /// Returns every element that is marked safe and has no local FailSafe warning. Unlike the
        /// writing path, it does no bit combining, adds no PDO placeholders and runs no conflict
        /// checks.
        /// </summary>
        public ICollection<IObjectDictionaryElement> GetSafeValuesForReading(PnDSystem system)
        {
            return system.GetAllItems()
                .OfType<IObjectDictionaryElement>()
                .Where(de =>
                    de.IsSafeValue
                    && !de.HasLocalWarning(PnDWarningType.FailSafe))
                .ToList();
        }

        /// <summary>
        /// The order matters here: conflict flags are cleared first, bit entries are combined and
        /// checked before they are removed from allItems, and the collision scan runs on the final
        /// list. The PDO placeholders take part in that scan but are filtered out of the returned
        /// list by the last Except.
        /// </summary>
        public List<IObjectDictionaryElement> GetSafeValuesForWriting(PnDSystem system, out List<PnDError> errors)
        {
            errors = new List<PnDError>();

            List<PnDConflict> conflicts = new List<PnDConflict>();
            List<IObjectDictionaryElement> safeValues = new List<IObjectDictionaryElement>();

            // This clears Conflict on every item in the system, not just the safe ones, so that
            // flags left by an earlier call don't persist once the cause is gone.
            system.GetAllItems().ToList().ForEach(item => item.ClearError(PnDErrorType.Conflict));

            List<IObjectDictionaryElement> allItems = system.GetAllItems()
                .OfType<IObjectDictionaryElement>()
                .Where(de =>
                    de.IsSafeValue
                    && !de.HasLocalWarning(PnDWarningType.FailSafe))
                .ToList();

            // Each safe PDO mapping module adds 208 placeholders (16 + 72 + 48 + 72, see
            // PdosDataEntries).
            List<IObjectDictionaryElement> pdoDataEntries = PdosDataEntries(system.ModuleEntries).ToList();

            allItems.AddRange(pdoDataEntries);

            // This runs while allItems still holds the raw bit containers, because it reads them
            // to build one combined entry per index and subindex.
            List<IObjectDictionaryElement> cobineBitDataEntry = CombineBitDataEntries(system, allItems, conflicts).ToList();

            // The overlap check includes safe bit entries that carry warnings, while the combining
            // step skips them.
            CheckBitDataEntriesForDuplications(system, allItems, conflicts);

            allItems.RemoveAll(item => item is IBitContainerDataEntry);

            safeValues.AddRange(allItems);

            safeValues.AddRange(cobineBitDataEntry);

            errors = conflicts.ConvertAll(o => (PnDError)o);

            // Conflicts from combining and from the overlap check come first in errors, followed
            // by index collisions.
            errors.AddRange(CheckForSafeValuesConflicts(system, safeValues).ConvertAll(o => (PnDError)o));

            return safeValues.Except(pdoDataEntries).ToList();
        }

        private List<PnDConflict> CheckForSafeValuesConflicts(
                                        PnDSystem system,
                                        List<IObjectDictionaryElement> safeValues)
        {
            List<PnDConflict> conflictsOutput = new List<PnDConflict>();

            while (safeValues.Count > 0)
            {
                IObjectDictionaryElement firstItem = safeValues[0];

                // The result includes firstItem itself, so the group always has at least one
                // element.
                List<IObjectDictionaryElement> saveValuesWithCurrentIndex = safeValues.FindAll(sv => sv.Index == firstItem.Index && sv.SubIndex == firstItem.SubIndex);

                saveValuesWithCurrentIndex = CheckBitDataEntriesAgainstCombainedDataEntries(saveValuesWithCurrentIndex);

                if (saveValuesWithCurrentIndex.Count > 1)
                {
                    PnDConflict conflict = new PnDConflict();

                    saveValuesWithCurrentIndex.ForEach(i =>
                    {
                        // A combined entry is expanded into its original bits so that each marked
                        // value is reported with its own name and module.
                        if (i is TempBitListDataEntry tempBitListDataEntry)
                        {
                            tempBitListDataEntry.CombinedDataEntries.ToList().ForEach(b =>
                            {
                                conflict.Errors.Add(
                                    new PnDError()
                                    {
                                        DataEntry = b as DataEntryBase,
                                        ModuleEntry = (system.GetAllParents(b as DataEntryBase)).Count > 0 ? (system.GetAllParents(b as DataEntryBase)).ToList()[0] : null,
                                        Description = $"Collision between Marked Values [{(b as DataEntryBase).Name}] on Index: 0x{b.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0')}, Subindex : 0x{b.SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0')}",
                                    });

                                // The null-conditional skips the flag when the bit has no parent
                                // module.
                                conflict.Errors.Last().ModuleEntry?.SetError(PnDErrorType.Conflict);
                            });
                        }
                        else
                        {
                            conflict.Errors.Add(
                                new PnDError()
                                {
                                    DataEntry = i as DataEntryBase,
                                    ModuleEntry = (system.GetAllParents(i as DataEntryBase)).Count > 0 ? (system.GetAllParents(i as DataEntryBase)).ToList()[0] : (i as DataEntryBase).Owner as ModuleEntry,
                                    Description = $"Collision between Marked Values [{(i as DataEntryBase).Name}] on Index: 0x{i.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0')}, Subindex : 0x{i.SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0')}",
                                });

                            conflict.Errors.Last().ModuleEntry?.SetError(PnDErrorType.Conflict);
                        }
                    });

                    conflictsOutput.Add(conflict);
                }

                // Except builds a new list without this group's members, so the loop ends once
                // every group has been visited.
                safeValues = safeValues.Except(saveValuesWithCurrentIndex).ToList();
            }

            return conflictsOutput;
        }


        /// <summary>
        /// Every bit container is compared with every other one. A conflict is created for each
        /// entry at position i that overlaps at least one other, and it gets one error per
        /// overlapping partner. Each of those errors describes entry i, not the partner. Because
        /// each entry of an overlapping pair is visited in turn, the pair can be reported from both
        /// sides.
        /// </summary>
        private void CheckBitDataEntriesForDuplications(
                                        PnDSystem system,
                                        List<IObjectDictionaryElement> allItems,
                                        List<PnDConflict> output)
        {
            List<IBitContainerDataEntry> allBits = new List<IBitContainerDataEntry>();

            allBits.AddRange(allItems
                .OfType<ObjectDictionaryBitDataEntry>()
                .Where(item => item.IsSafeValue));

            allBits.AddRange(allItems
                .OfType<ObjectDictionaryMaskedListDataEntry>()
                .Where(item => item.IsSafeValue));

            for (Int32 i = 0; i < (allBits.Count - 1); i++)
            {
                PnDConflict conflict = new PnDConflict();

                for (Int32 j = 0; j < allBits.Count; j++)
                {
                    if (i != j)
                    {
                        if (allBits[i].IsOverlap(allBits[j]))
                        {
                            conflict.Errors.Add(
                                new PnDError()
                                {
                                    DataEntry = allBits[i] as DataEntryBase,
                                    ModuleEntry = system.GetAllParents(allBits[i] as DataEntryBase).FirstOrDefault(),
                                    Description = String.Format(Resources.SafeValuesService_CheckBitDataEntriesForDuplications_Collision_between_bit_control_objects___0___on_Index__0x_1___Subindex___0x_2_,
                                        allBits[i].ToString(), allBits[i].Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0'), allBits[i].SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0')),
                                });

                            conflict.Errors.Last().ModuleEntry.SetError(PnDErrorType.Conflict);
                        }
                    }
                }

                if (conflict.Errors.Count > 0)
                {
                    output.Add(conflict);
                }
            }
        }

        /// <summary>
        /// This groups bit containers that have no warnings by index and subindex. For each group
        /// it builds one synthetic TempBitListDataEntry that takes the group's values. For example,
        /// two bits at one address and a third bit at another address produce two combined entries.
        /// </summary>
        private ICollection<IObjectDictionaryElement> CombineBitDataEntries(
                                        PnDSystem system,
                                        List<IObjectDictionaryElement> allItems,
                                        List<PnDConflict> conflictsOutput)
        {
            List<IObjectDictionaryElement> combinedEntries = new List<IObjectDictionaryElement>();

            List<IBitContainerDataEntry> allBits = new List<IBitContainerDataEntry>();

            allBits.AddRange(allItems
                .OfType<ObjectDictionaryBitDataEntry>()
                .Where(item => item.IsSafeValue && !item.HasWarnings));

            allBits.AddRange(allItems
                .OfType<ObjectDictionaryMaskedListDataEntry>()
                .Where(item => item.IsSafeValue && !item.HasWarnings));

            while (allBits.Count > 0)
            {
                IBitContainerDataEntry firstItem = allBits[0];

                List<IBitContainerDataEntry> accordingIndicesItems = allBits
                    .FindAll(bi => bi.Index == firstItem.Index && bi.SubIndex == firstItem.SubIndex);

                TempBitListDataEntry newEntry = new TempBitListDataEntry()
                {
                    Name = String.Format(Resources.SafeValuesService_CombineBitDataEntries_Combined_bits_object__0__, firstItem.ToString()),
                    Index = firstItem.Index,
                    SubIndex = firstItem.SubIndex,
                    IsSafeValue = true,
                    ValueType = firstItem.ValueType,
                    DataEntryType = DataEntryType.DataEntry
                };

                // Guid.Empty marks this entry as synthetic, which lets
                // CheckBitDataEntriesAgainstCombainedDataEntries recognise it.
                newEntry.SetID(Guid.Empty);

                Boolean valueTypeIsSame = true;

                accordingIndicesItems.ForEach(i =>
                {
                    if (i.ValueType != firstItem.ValueType)
                    {
                        valueTypeIsSame = false;
                    }
                });

                if (valueTypeIsSame)
                {
                    accordingIndicesItems.ForEach(i =>
                    {
                        try
                        {
                            // A member whose value cannot be applied is reported and flagged
                            // Local_OD_ValueValidationFailed. The combined entry is still added
                            // with the members that did apply.
                            newEntry.ApplyValueFromBitContainer(i);
                        }
                        catch
                        {
                            PnDConflict conflict = new PnDConflict();

                            conflict.Errors.Add(
                                new PnDError()
                                {
                                    DataEntry = i as DataEntryBase,
                                    ModuleEntry = (system.GetAllParents(i as DataEntryBase)).Count > 0 ? (system.GetAllParents(i as DataEntryBase)).ToList()[0] : null,
                                    Description = $"Invalid input value in [{(i as DataEntryBase).Name}] on Index: 0x{i.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0')}, Subindex : 0x{i.SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0')}",
                                });

                            ((IErrorReporter)i).SetError(PnDErrorType.Local_OD_ValueValidationFailed);

                            conflict.Errors.Last().ModuleEntry.SetError(PnDErrorType.Conflict);

                            conflictsOutput.Add(conflict);
                        }
                    });

                    combinedEntries.Add(newEntry);
                }
                else
                {
                    // When the ValueTypes differ, no combined entry is built, and a single
                    // conflict lists every member of the group.
                    PnDConflict conflict = new PnDConflict();

                    accordingIndicesItems.ForEach(i =>
                    {
                        conflict.Errors.Add(
                            new PnDError()
                            {
                                DataEntry = i as DataEntryBase,
                                ModuleEntry = (system.GetAllParents(i as DataEntryBase)).Count > 0 ? (system.GetAllParents(i as DataEntryBase)).ToList()[0] : null,
                                Description = $"OD Type is not the same accross the Marked Values [{(i as DataEntryBase).Name}] on Index: 0x{i.Index.ToString(StringFormat.String_Format_X).PadLeft(4, '0')}, Subindex : 0x{i.SubIndex.ToString(StringFormat.String_Format_X).PadLeft(2, '0')}",
                            });

                        conflict.Errors.Last().ModuleEntry.SetError(PnDErrorType.Conflict);
                    });

                    conflictsOutput.Add(conflict);
                }

                // Removing the whole group ensures that each address is combined exactly once.
                allBits = allBits.Except(accordingIndicesItems).ToList();
            }

            return combinedEntries;
        }

        /// <summary>
        /// This builds Int32 placeholders for the PDO communication and mapping indices of each
        /// safe PdoMappingModuleEntry. It does not read any values from the module.
        /// </summary>
        private List<IObjectDictionaryElement> PdosDataEntries(IEnumerable<ModuleEntry> moduleEntries)
        {
            List<IObjectDictionaryElement> pdoDataEntries = new List<IObjectDictionaryElement>();

            foreach (PdoMappingModuleEntry mappingEntry in moduleEntries.OfType<PdoMappingModuleEntry>().Where(me => me.IsSafeValue).ToList())
            {
                // Add rxPdosCommPar entries:
                for (UInt16 i = 0x1400; i <= 0x1407; i++)
                {
                    // This gives 8 indices × subindices 1 to 2 = 16 entries.
                    for (Byte j = 1; j <= 2; j++)
                    {
                        ObjectDictionaryDataEntry<Int32> newDataEntry = new ObjectDictionaryDataEntry<Int32>()
                        {
                            Name = Resources.SafeValuesService_PdosDataEntries_PDO_object_from_CANopen_PDO_mapping,
                            Index = i,
                            SubIndex = j,
                            IsSafeValue = true,
                            ValueType = ObjectEntryDataType.I32,
                            DataEntryType = DataEntryType.DataEntry,
                            Owner = mappingEntry
                        };

                        newDataEntry.SetID(Guid.Empty);

                        pdoDataEntries.Add(newDataEntry);
                    }
                }

                // Add rxPdosMapping entries:
                for (UInt16 i = 0x1600; i <= 0x1607; i++)
                {
                    // This gives 8 indices × subindices 0 to 8 = 72 entries.
                    for (Byte j = 0; j <= 8; j++)
                    {
                        ObjectDictionaryDataEntry<Int32> newDataEntry = new ObjectDictionaryDataEntry<Int32>()
                        {
                            Name = Resources.SafeValuesService_PdosDataEntries_PDO_object_from_CANopen_PDO_mapping,
                            Index = i,
                            SubIndex = j,
                            IsSafeValue = true,
                            ValueType = ObjectEntryDataType.I32,
                            DataEntryType = DataEntryType.DataEntry,
                            Owner = mappingEntry
                        };

                        newDataEntry.SetID(Guid.Empty);

                        pdoDataEntries.Add(newDataEntry);
                    }
                }

                // Add txPdosCommPar entries:
                for (UInt16 i = 0x1800; i <= 0x1807; i++)
                {
                    // This gives 8 indices × subindices 1 to 6 = 48 entries.
                    for (Byte j = 1; j <= 6; j++)
                    {
                        ObjectDictionaryDataEntry<Int32> newDataEntry = new ObjectDictionaryDataEntry<Int32>()
                        {
                            Name = Resources.SafeValuesService_PdosDataEntries_PDO_object_from_CANopen_PDO_mapping,
                            Index = i,
                            SubIndex = j,
                            IsSafeValue = true,
                            ValueType = ObjectEntryDataType.I32,
                            DataEntryType = DataEntryType.DataEntry,
                            Owner = mappingEntry
                        };

                        newDataEntry.SetID(Guid.Empty);

                        pdoDataEntries.Add(newDataEntry);
                    }
                }

                // Add txPdosMapping entries:
                for (UInt16 i = 0x1A00; i <= 0x1A07; i++)
                {
                    // This gives 8 indices × subindices 0 to 8 = 72 entries, which brings the
                    // total to 208 per module.
                    for (Byte j = 0; j <= 8; j++)
                    {
                        ObjectDictionaryDataEntry<Int32> newDataEntry = new ObjectDictionaryDataEntry<Int32>()
                        {
                            Name = Resources.SafeValuesService_PdosDataEntries_PDO_object_from_CANopen_PDO_mapping,
                            Index = i,
                            SubIndex = j,
                            IsSafeValue = true,
                            ValueType = ObjectEntryDataType.I32,
                            DataEntryType = DataEntryType.DataEntry,
                            Owner = mappingEntry
                        };

                        newDataEntry.SetID(Guid.Empty);

                        pdoDataEntries.Add(newDataEntry);
                    }
                }
            }

            return pdoDataEntries;
        }

        /// <summary>
        /// If marked Values contain a bit, which is part of a markedBitList (MaskedListObject) we remove this bit object, as the masked List will always be written
        /// </summary>
        private List<IObjectDictionaryElement> CheckBitDataEntriesAgainstCombainedDataEntries(List<IObjectDictionaryElement> items)
        {
            // Any element with an empty ID counts here, which covers both the combined bit entries
            // and the PDO placeholders.
            List<IObjectDictionaryElement> combinedBitDataEntries = items.Where(i => (i as DataEntryBase).ID == Guid.Empty).ToList();
            List<ObjectDictionaryBitDataEntry> BitDataEntriesChecked = items.OfType<ObjectDictionaryBitDataEntry>().ToList();


            // When the group contains at least one synthetic entry, every
            // ObjectDictionaryBitDataEntry is removed from the list it was given, and that same
            // list is returned. The Contains test stops a bit from being removed twice when there
            // are several synthetic entries.
            foreach (IObjectDictionaryElement item in combinedBitDataEntries)
            {
                foreach(ObjectDictionaryBitDataEntry bitEntry in BitDataEntriesChecked.Cast<ObjectDictionaryBitDataEntry>().Where(bitEntry => items.Contains(bitEntry)))
                {
                    items.Remove(bitEntry);
                }
            }

            return items;
        }
    }
}
