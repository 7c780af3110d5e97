/*
 * Parity settings whose XML form is the decimal value, so Odd serializes as "6".
 */
using System;
using System.Xml.Serialization;

namespace lanbenia.services.nanolib.enums
{
    [Serializable]
    public enum ModbusRtuParity : uint
    {
        [XmlEnum(Name = "0")]
        None = 0,
        [XmlEnum(Name = "6")]
        Odd = 6,
        [XmlEnum(Name = "4")]
        Even = 4
    }
}
