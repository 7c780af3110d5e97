using lanbenia.pnds.model.files.od;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.files
{
    /// <summary>
    /// XML object dictionary file: its entries in file order, named like the entry and sub-entry
    /// elements (lower camel case).
    /// </summary>
    [XmlRoot("objectDictionary")]
    public class ObjectDictionaryFile
    {
        [XmlElement("entry")]
        public ObjectDictionaryEntry[] Entry { get; set; }
    }
}
