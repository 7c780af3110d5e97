using lanbenia.pnds.service.tree;
using System;
using System.Linq;

namespace lanbenia.pnds.service.project;

/// <summary>
/// Service provides an API to the clipboard (via the ClipboardManager).
/// It serializes data to and from XML.
/// </summary>
public interface IClipboardService
{
    /// <summary>
    /// Clears the CodeManager.
    /// </summary>
    void ClearModuleEntry();

    /// <summary>
    /// Clears the ClipboardManager.
    /// </summary>
    void ClearTreeDataStructure();

    /// <summary>
    /// Copies a ModuleEntry to the ClipboardService.
    /// </summary>
    /// <param name="dataToCopy">ModuleEntry to copy.</param>
    /// <returns>True indicates that the ModuleEntry was copied.</returns>
    bool CopyModuleEntry(ModuleEntry dataToCopy);

    /// <summary>
    /// Copies a PnDProjectDataStructure to the ClipboardService.
    /// </summary>
    /// <param name="dataToCopy">PnDProjectDataStructure to copy.</param>
    /// <returns>True indicates that the PnDProjectDataStructure was copied.</returns>
    bool CopyTreeDataStructure(PnDProjectDataStructure dataToCopy);

    /// <summary>
    /// Returns if a ModuleEntry is available on the ClipboardService.
    /// </summary>
    /// <typeparam name="T">Type of the ModuleEntry</typeparam>
    /// <returns>Returns a boolean and is true if a ModuleEntry is available.</returns>
    bool IsAvailableModuleEntry<T>() where T : ModuleEntry;

    /// <summary>
    /// Returns if a TreeDataStructure is available on the ClipboardService.
    /// </summary>
    /// <typeparam name="T">Type of the TreeDataStructure</typeparam>
    /// <returns>Returns a boolean and is true if a TreeDataStructure is available.</returns>
    bool IsAvailableTreeDataStructure<T>() where T : PnDProjectDataStructure;

    /// <summary>
    /// Paste the ModuleEntry from the ClipboardManager into a temporary class.
    /// </summary>
    /// <typeparam name="T">Type of the ModuleEntry</typeparam>
    /// <returns>Returns an object of the type T, the type of the ModuleEntry.</returns>
    T PasteModuleEntry<T>() where T : ModuleEntry;

    /// <summary>
    /// Paste the TreeDataStructure from the ClipboardManager into a temporary class.
    /// </summary>
    /// <typeparam name="T">Type of the TreeDataStructure</typeparam>
    /// <returns>Returns an object of the type T, the type of the TreeDataStructure.</returns>
    T PasteTreeDataStructure<T>() where T : PnDProjectDataStructure;
}
