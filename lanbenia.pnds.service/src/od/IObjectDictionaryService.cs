using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.files;
using lanbenia.pnds.model.persistance.tree;
using lanbenia.pnds.service.tree;
using lanbenia.pnds.service.tree.interfaces;
using System;
using System.Collections.Generic;

namespace lanbenia.pnds.service.od;

/// <summary>
/// Central service for ObjectDictionary-handling.
/// It uses the ODParser in order to parse files.
/// </summary>
public interface IObjectDictionaryService
{
    /// <summary>
    /// Searches for a specific OD-Element by the full command.
    /// The command can differ from most commands with breakpoints.
    /// </summary>
    /// <param name="command">OD-Element; Command</param>
    /// <returns>ObjectDictionaryItem or null.</returns>
    List<ObjectDictionaryItem> SearchForOdElements(string command);

    /// <summary>
    /// Reads an OD-xml from a specified <see cref="PnDSystem"/>.
    /// </summary>
    /// <param name="currentSystem"><see cref="PnDSystem"/> from which OD-xml is read.</param>
    /// <returns>Boolean true if file is correctly loaded</returns>
    bool UpdateOdXml(PnDSystem currentSystem);

    /// <summary>
    /// Method for loading the O.D. based on the id from the controller.
    /// </summary>
    /// <param name="systemDataItem">Corresponding SystemDataItem that stors the selected O.D. for a specific device</param>
    /// <returns>Boolean true if file is correctly loaded</returns>
    bool LoadOdXml(SystemDataItem systemDataItem);

    /// <summary>
    /// For test,ations only -- do not use productive.
    /// Downloads and parses the OD. This method is used at connect in order to provide the data in the odservice for other requests.
    /// Additionally this method directly returns a parsed od.
    /// </summary>
    /// <returns>Downloads the OD and parses it from contents.</returns>
    ObjectDictionaryFile ReadRaw(string content, PnDSystem currentSystem);

    /// <summary>
    /// Parse the Object Dictionaryy (OD) contents.
    /// This method is used at import and when the OD is fetched from the OD-repository.
    /// </summary>
    /// <param name="index">The index of ODElement.</param>
    /// <param name="subindex">The subindex of ODElement.</param>
    /// <returns>The specified OD- element.</returns>
    ObjectDictionaryItem LoadItem(ushort index, byte subindex);

    /// <summary>
    /// Finds the Data type of an OD Item.
    /// </summary>
    /// <param name="index">Index of OD Item.</param>
    /// <param name="subindex">Subindex of OD Item.</param>
    /// <returns><see cref="Enum"/> element with the Data Type of the OD Item.</returns>
    ObjectEntryDataType FindDataType(ushort index, byte subindex);

    /// <summary>
    /// Returns a list of all selectable OD groups.
    /// </summary>
    /// <returns>Enumerable list of OD groups</returns>
    IEnumerable<OdItem> GetSelectableOdGroups();

    /// <summary>
    /// Returns a list of all selectable OD elements for given OD group.
    /// </summary>
    /// <param name="odGroup">The OD group.</param>
    /// <returns>Enumerable list of OD elements</returns>
    IEnumerable<OdItem> GetSelectableOdElements(OdGroup odGroup);

    /// <summary>
    /// Determines whether the given index is allowed to be written
    /// </summary>
    /// <param name="index">OD Index to check</param>
    /// <param name="isPrivate">Boolean that is true if OD Item is private</param>
    /// <param name="allowPrivate">Boolean that is true if private index is allowed</param>
    /// <returns>Boolean that is true if item is allowed</returns>
    bool IsOdItemAllowed(ushort index, bool isPrivate, bool allowPrivate);

    /// <summary>
    /// Determines whether the specified OD item is private.
    /// </summary>
    /// <param name="index">Index of the OD item to be checked.</param>
    /// <param name="subIndex">Subindex of the OD item to be checked.</param>
    /// <returns>bool that is true if item is private</returns>
    bool IsOdItemPrivate(ushort index, byte subIndex);

    /// <summary>
    /// Determines whether the specified OD Element is private.
    /// </summary>
    /// <param name="objectDictionaryElement">OD Element to be checked.</param>
    /// <returns>bool that is true if item is private</returns>
    bool IsOdItemPrivate(IObjectDictionaryElement objectDictionaryElement);

    /// <summary>
    /// Loads the Raw Common OD
    /// </summary>
    /// <returns>string content with the Raw Common OD</returns>
    string LoadCommonOdAsString();

    /// <summary>
    /// Loads the Raw Common OD as bytes
    /// </summary>
    /// <returns>byte[] content with the Raw Common OD</returns>
    byte[] LoadCommonOdAsBytes();

    /// <summary>
    /// Saves the Common OD and triggers the reload of the same.
    /// </summary>
    /// <param name="od">OD XML file</param>
    void SaveCommonOd(ObjectDictionaryFile od);

    /// <summary>
    /// Event raised when the common OD has been saved.
    /// </summary>
    event EventHandler CommonOdSaved;
}
