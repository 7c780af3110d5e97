/*
 * Keeps one module entry and one tree structure as an in-memory clipboard, each slot holding the
 * reference it was given. Paste succeeds only when the stored object's runtime type is exactly the
 * requested type. It then returns a deep copy rather than the stored object, so repeated pastes
 * give independent objects. Module entries are copied by type-specific clone calls and get a new
 * ID. Structures are copied node by node through CloneAllElementsRecursively, which uses the
 * module-entry cloner for children that are not structures.
 */
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.dataentries;
using lanbenia.pnds.service.tree.interfaces;
using lanbenia.pnds.service.tree.moduleentries;
using System;

namespace lanbenia.pnds.service.project;

public class ClipboardService : IClipboardService
{
    private ModuleEntry? _moduleEntryInClipboard;
    private TreeDataStructute? _treeDataInClipboard;

    public void ClearModuleEntry() => _moduleEntryInClipboard = null;

    public void ClearTreeDataStructure() => _treeDataInClipboard = null;

    /// <summary>
    /// Only the reference is stored and the copy is made at paste time, so edits to the source
    /// before pasting show up in the pasted copy. A null argument returns false and keeps the
    /// previous content.
    /// </summary>
    public bool CopyModuleEntry(ModuleEntry dataToCopy)
    {
        if (dataToCopy != null)
        {
            ClearModuleEntry();
            _moduleEntryInClipboard = dataToCopy;
            return true;
        }
        return false;
    }

    public bool CopyTreeDataStructure(PnDProjectDataStructure dataToCopy)
    {
        if (dataToCopy != null)
        {
            ClearTreeDataStructure();
            _treeDataInClipboard = dataToCopy;
            return true;
        }
        return false;
    }

    /// <summary>
    /// The match is on exact type: with a ComplexModuleEntry stored,
    /// IsAvailableModuleEntry&lt;ModuleEntry&gt;() returns false because subclasses do not count.
    /// </summary>
    public bool IsAvailableModuleEntry<T>() where T : ModuleEntry
    {
        if (_moduleEntryInClipboard != null)
            return _moduleEntryInClipboard.GetType() == typeof(T);
        return false;
    }

    public bool IsAvailableTreeDataStructure<T>() where T : PnDProjectDataStructure
    {
        if (_treeDataInClipboard != null)
            return _treeDataInClipboard.GetType() == typeof(T);
        return false;
    }

    /// <summary>
    /// Each call clones again, so pasting twice gives two separate entries with different IDs.
    /// </summary>
    public T? PasteModuleEntry<T>() where T : ModuleEntry
    {
        if (IsAvailableModuleEntry<T>())
            return CloneSingleModuleEntry(_moduleEntryInClipboard as T) as T;
        return default;
    }

    public T? PasteTreeDataStructure<T>() where T : PnDProjectDataStructure
    {
        if (IsAvailableTreeDataStructure<T>())
            return CloneTreeDataStructure(_treeDataInClipboard as T) as T;
        return default;
    }

    private static PnDProjectDataStructure? CloneTreeDataStructure(PnDProjectDataStructure? OriginalData)
    {
        PnDProjectDataStructure newData;

        // Oscilloscope settings have their own clone method and skip the recursive walk over
        // children.
        if (OriginalData is OscilloscopeSettingsDataEntry)
        {
            newData = (OriginalData as OscilloscopeSettingsDataEntry).CloneOscilloscope();
        }
        else
            newData = CloneAllElementsRecursively(OriginalData);

        return newData;
    }

    private static PnDProjectDataStructure CloneAllElementsRecursively(PnDProjectDataStructure OriginalData)
    {
        // The node itself is cloned first, and each child clone is then added to it in the order
        // Siblings yields them.
        PnDProjectDataStructure? NewData = OriginalData.Clone(null, true) as PnDProjectDataStructure;

        //iterate through all children
        foreach (ITreeNode<ItemViewModel> siblingItemViewModel in OriginalData.Siblings)
        {
            if (siblingItemViewModel is PnDProjectDataStructure structureItemViewModel)
            {
                var childDataStructure = CloneAllElementsRecursively(structureItemViewModel);
                if (childDataStructure != null)
                {
                    NewData.AddTreeNode(childDataStructure);
                }
            }
            else
            {
                if (siblingItemViewModel != null)
                {
                    // A child that is not a PnDProjectDataStructure is cast to ModuleEntry, so a
                    // child of any other type throws InvalidCastException here.
                    ModuleEntry? newsibling = CloneSingleModuleEntry((ModuleEntry)siblingItemViewModel);

                    if (newsibling != null)
                    {
                        NewData.AddTreeNode(newsibling);
                    }
                }
            }
        }

        return NewData;
    }

    private static ModuleEntry? CloneSingleModuleEntry(ModuleEntry? OriginalData)
    {
        ModuleEntry? NewData = null;
        // ComplexModuleEntry uses its own clone method, and every other entry goes through
        // Clone(null, true).
        if (OriginalData is ComplexModuleEntry complex)
        {
            NewData = complex.CloneComplexUC(complex);
        }
        else if (OriginalData is PnDActualValueModuleEntry actualValue)
        {
            NewData = (PnDActualValueModuleEntry)actualValue.Clone(null, true);
        }
        else if (OriginalData != null)
        {
            ModuleEntry entry = OriginalData;
            NewData = (ModuleEntry)entry.Clone(null, true);
        }

        // The fresh Guid keeps a pasted entry from sharing its ID with the source. Only module
        // entries are given a new ID in this class.
        if (NewData is not null)
            NewData.ID = Guid.NewGuid();

        return NewData;
    }
}
