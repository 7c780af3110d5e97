/*
 * Persists a firmware update module's file name together with two blob entries, one for a firmware
 * file and one for a binary file.
 */
using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.complex
{
    /// <summary>
    /// Firmware update module entry data item.
    /// </summary>
    [System.Serializable]
    public class FirmwareUpdateModuleEntryDataItem : ModuleEntryDataItem
    {
        [XmlElement()]
        public string FileName { get; set; }
        [XmlElement()]
        public BlobDataEntryDataItem FwFile { get; set; }
        [XmlElement()]
        public BlobDataEntryDataItem BinFile { get; set; }
    }
}
