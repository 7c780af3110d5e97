using System;
using System.ComponentModel;

namespace lanbenia.pnds.model.device.errors;
/// <summary>
/// Emergency Error Groups
/// </summary>
[Flags]
public enum CiaErrorGroup
{
    /// <summary>
    /// No error group
    /// </summary>
    CIA_NO_ERROR = 0x00,

    /// <summary>
    /// General Error
    /// </summary>
    [Description("Generic error")]
    CIA_GENERIC = 0x01,

    /// <summary>
    /// Current error group
    /// </summary>
    [Description("Current")]
    CIA_CURRENT = 0x02,

    /// <summary>
    /// Voltage error group
    /// </summary>
    [Description("Voltage")]
    CIA_VOLTAGE = 0x04,

    /// <summary>
    /// Temperature error group
    /// </summary>
    [Description("Temperature")]
    CIA_TEMPERATURE = 0x08,

    /// <summary>
    /// Communication error group
    /// </summary>
    [Description("Comunication")]
    CIA_COMMUNICATION = 0x10,

    /// <summary>
    /// Device Profile related
    /// </summary>
    [Description("Relates to the device profile")]
    CIA_DEVICE_SPECIFIC = 0x20,

    /// <summary>
    /// Manufacturer-specific errors
    /// </summary>
    [Description("Manufacturer-specific")]
    CIA_MANUFACTURER_SPECIFIC = 0x80
}
