using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.services.nanolib.enums;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.communication
{
    /// <summary>
    /// The value of a CAN-Settings module's Xml node
    /// </summary>
    [System.Serializable]
    public class CanSettingsModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Gets or sets the device ID of the CAN interface.
        /// </summary>
        [XmlElement("DeviceID")]
        public uint DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the baud rate of the CAN interface.
        /// </summary>
        [XmlElement()]
        public CanBusBaudrate CanBusBaudrate { get; set; }
    }
}
