/*
 * Serial baud rates for Modbus RTU, where each member's value equals the rate in its name.
 */
using System;
using System.Xml.Serialization;

namespace lanbenia.services.nanolib.enums
{
    [Serializable]
    public enum ModbusRtuBaudrate : uint
    {
        /// <summary>
        /// XmlEnum makes the XML hold the bare number, for example "9600" rather than
        /// "Baudrate_9600", so reading the XML back needs exactly these strings.
        /// </summary>
        [XmlEnum(Name = "7200")]
        Baudrate_7200   = 7200,
        [XmlEnum(Name = "9600")]
        Baudrate_9600   = 9600,
        [XmlEnum(Name = "14400")]
        Baudrate_14400  = 14400,
        [XmlEnum(Name = "19200")]
        Baudrate_19200  = 19200,
        [XmlEnum(Name = "38400")]
        Baudrate_38400  = 38400,
        [XmlEnum(Name = "56000")]
        Baudrate_56000  = 56000,
        [XmlEnum(Name = "57600")]
        Baudrate_57600  = 57600,
        [XmlEnum(Name = "115200")]
        Baudrate_115200 = 115200,
        [XmlEnum(Name = "128000")]
        Baudrate_128000 = 128000,
        [XmlEnum(Name = "256000")]
        Baudrate_256000 = 256000,
    }
}
