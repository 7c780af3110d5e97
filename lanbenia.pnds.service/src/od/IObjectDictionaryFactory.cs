namespace lanbenia.pnds.service.od;

/// <summary>
/// Builds object dictionaries from raw XML bytes.
/// </summary>
public interface IObjectDictionaryFactory
{
    /// <summary>
    /// Create a ObjectDictionary from an xml string as input.
    /// The XmlDocument object dictionary format contaisn mainly indices and entries.
    /// </summary>
    /// <param name="input">An xmldocument transformed to a string.</param>
    /// <param name="dictionaryComm">Provides provate ods, create objects that reflect private ods, not important for generic ods.</param>
    /// <param name="isCustom">The ObjectDictionary is custom-made to respective user device.</param>
    /// <returns>Return a newly created ObjectDictionary or null if it fails to create one.</returns>
    ObjectDictionary Create(byte[] input, IObjectDictionaryComm dictionaryComm, bool isCustom);
}
