using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.services.nanolib.enums;
using System.Xml.Serialization;

namespace lanbenia.pnds.model.persistance.tree.communication
{
    /// <summary>
    /// The value of a ModbusRtuSettings module's Xml node
    /// </summary>
    [System.Serializable]
    public class ModbusRtuSettingsModuleEntryDataItem : ModuleEntryDataItem
    {
        /// <summary>
        /// Gets or sets the device ID of the Modbus RTU interface.
        /// </summary>
        [XmlElement("DeviceID")]
        public uint DeviceId { get; set; }

        /// <summary>
        /// Gets or sets the baud rate of the Modbus RTU interface.
        /// </summary>
        [XmlElement()]
        public ModbusRtuBaudrate ModbusRtuBaudrate { get; set; } = ModbusRtuBaudrate.Baudrate_19200;

        /// <summary>
        /// Gets or sets the parity of the Modbus RTU interface.
        /// </summary>
        [XmlElement()]
        public ModbusRtuParity Parity { get; set; } = ModbusRtuParity.Even;
    }
}
