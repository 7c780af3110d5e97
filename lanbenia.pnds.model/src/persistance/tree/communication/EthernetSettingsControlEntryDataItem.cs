using lanbenia.pnds.model.persistance.tree.data;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.communication
{
    /// <summary>
    /// The value of a EthernetSettings module's Xml node.
    /// </summary>
    [System.Serializable]
    public class EthernetSettingsControlEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Gets or sets the EthernetSettings data entry item of the module entry.
        /// </summary>
        [XmlElement()]
        public EthernetSettingsDataItem DataEntry { get; set; }
    }
}
