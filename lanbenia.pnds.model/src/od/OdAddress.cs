/*
 * Gives each object dictionary entry that the program uses a fixed address object, so callers name
 * a device object instead of repeating its index and subindex numbers. Each address is a static
 * readonly instance, built once when the type is first used and then shared by all callers. The
 * three constants at the end are the values written to those objects. The class holds no other
 * state.
 */
namespace lanbenia.pnds.model.od;

/// <summary>
/// Address of one object dictionary entry (16-bit index, 8-bit subindex), with the addresses and
/// magic values the program reads and writes by name. Each name ends in its index and subindex,
/// e.g. Controlword_x6040_x00 is 0x6040:00.
/// </summary>
public sealed class OdAddress
{
    /// <summary>
    /// No range check is needed, because the parameter types already limit index to 0x0000–0xFFFF
    /// and subindex to 0–255. Equals is not overridden, so two instances built from the same
    /// numbers are different objects; compare Index and SubIndex rather than the references.
    /// </summary>
    public OdAddress(ushort index, byte subIndex)
    {
        Index = index;
        SubIndex = subIndex;
    }

    /// <summary>
    /// Getter-only and set once in the constructor, so a shared instance never changes under its
    /// users.
    /// </summary>
    public ushort Index { get; }

    public byte SubIndex { get; }

    /// <summary>
    /// The addresses are kept in ascending order of index, then subindex. A new address goes in by
    /// its numbers, e.g. 0x2011 goes between 0x2010 and 0x2012.
    /// </summary>
    public static readonly OdAddress x0967_x00 = new(0x0967, 0x00);
    public static readonly OdAddress x0968_x00 = new(0x0968, 0x00);
    public static readonly OdAddress ErrorRegister_x1001_x00 = new(0x1001, 0x00);
    public static readonly OdAddress PredefinedErrorField_x1003_x00 = new(0x1003, 0x00);
    public static readonly OdAddress ManufacturerDeviceName_x1008_x00 = new(0x1008, 0x00);
    public static readonly OdAddress ManufacturerSoftwareVersion_x100A_x00 = new(0x100A, 0x00);
    /// <summary>
    /// Under CiA 301, subindex 0x00 of a record or array such as 0x1010 or 0x1400 holds the number
    /// of its highest sub-entry, not a value of its own.
    /// </summary>
    public static readonly OdAddress StoreParameters_x1010_x00 = new(0x1010, 0x00);
    /// <summary>
    /// The store entries for each bus differ only in subindex: 0x1010:0A, 0x1010:0B and 0x1010:0C
    /// are subindexes 10, 11 and 12 of the same index 4112.
    /// </summary>
    public static readonly OdAddress StoreParameters_CAN_x1010_x0A = new(0x1010, 0x0A);
    public static readonly OdAddress StoreParameters_Modbus_x1010_x0B = new(0x1010, 0x0B);
    public static readonly OdAddress StoreParameters_Ethernet_x1010_x0C = new(0x1010, 0x0C);
    public static readonly OdAddress RestoreDefaultParameters_x1011_x00 = new(0x1011, 0x00);
    public static readonly OdAddress ProductCode__x1018_x02 = new(0x1018, 0x02);
    public static readonly OdAddress ReceivePDO1CommunicationParameter_x1400_x00 = new(0x1400, 0x00);
    public static readonly OdAddress TransmitPDO1CommunicationParameter_x1800_x00 = new(0x1800, 0x00);
    public static readonly OdAddress ProgramControlNanoJ_x1F51_x02 = new(0x1F51, 0x02);
    public static readonly OdAddress CANopenBaudrate_x2005_x00 = new(0x2005, 0x00);
    public static readonly OdAddress CANopenNodeID_x2009_x00 = new(0x2009, 0x00);
    public static readonly OdAddress IEEE802MACAddress_x200F_x00 = new(0x200F, 0x00);
    public static readonly OdAddress IPConfiguration_x2010_x00 = new(0x2010, 0x00);
    public static readonly OdAddress StaticIPv4Address_x2011_x00 = new(0x2011, 0x00);
    public static readonly OdAddress StaticIPv4SubnetMask_x2012_x00 = new(0x2012, 0x00);
    public static readonly OdAddress StaticIPv4GatewayAddress_x2013_x00 = new(0x2013, 0x00);
    public static readonly OdAddress MODBUSSlaveAddress_x2028_x00 = new(0x2028, 0x00);
    public static readonly OdAddress MODBUSRTUBaudrate_x202A_x00 = new(0x202A, 0x00);
    public static readonly OdAddress MODBUSRTUParity_x202D_x00 = new(0x202D, 0x00);
    public static readonly OdAddress FieldbusModuleAvailability_x2101_x00 = new(0x2101, 0x00);
    public static readonly OdAddress PDIInput_x2291_x01 = new(0x2291, 0x01);
    public static readonly OdAddress PDIInput_x2291_x04 = new(0x2291, 0x04);
    public static readonly OdAddress PDIOutput_x2292_x01 = new(0x2292, 0x01);
    public static readonly OdAddress NanoJControl_x2300_x00 = new(0x2300, 0x00);
    public static readonly OdAddress NanoJStatus_x2301_x00 = new(0x2301, 0x00);
    public static readonly OdAddress NanoJErrorCode_x2302_x00 = new(0x2302, 0x00);
    /// <summary>
    /// Four subindexes of one index, 0x2303:02 to 0x2303:05, give the flash and RAM start and end
    /// addresses of the NanoJ program.
    /// </summary>
    public static readonly OdAddress NanoJFlashStart_x2303_x02 = new(0x2303, 0x02);
    public static readonly OdAddress NanoJFlashEnd_x2303_x03 = new(0x2303, 0x03);
    public static readonly OdAddress NanoJRamStart_x2303_x04 = new(0x2303, 0x04);
    public static readonly OdAddress NanoJRamEnd_x2303_x05 = new(0x2303, 0x05);
    public static readonly OdAddress NanoJOutputs_x2500_x20 = new(0x2500, 0x20);
    public static readonly OdAddress BootloaderAndRebootSettings_x2800_x00 = new(0x2800, 0x00);
    /// <summary>
    /// The reboot command and its delay in milliseconds are subindexes 1 and 2 of 0x2800, whose
    /// subindex 0 is the entry above.
    /// </summary>
    public static readonly OdAddress RebootCommand_x2800_x01 = new(0x2800, 0x01);
    public static readonly OdAddress RebootDelayTimeInMs_x2800_x02 = new(0x2800, 0x02);
    public static readonly OdAddress FeedbackIncrementalABI1_Alignment_x33A0_x02 = new(0x33A0, 0x02);
    public static readonly OdAddress FeedbackIncrementalABI2_Alignment_x33A1_x02 = new(0x33A1, 0x02);
    public static readonly OdAddress Feedback_SSI1_Alignment_x33B0_x02 = new(0x33B0, 0x02);
    public static readonly OdAddress Feedback_SSI1_Alignment_x33B1_x02 = new(0x33B1, 0x02);
    public static readonly OdAddress EthernnetIPRxPDOMapping_x3501_x00 = new(0x3501, 0x00);
    public static readonly OdAddress MODBUSRxPDOMapping_x3502_x00 = new(0x3502, 0x00);
    public static readonly OdAddress EthernetIPTxPDMapping_x3601_x00 = new(0x3601, 0x00);
    public static readonly OdAddress MODBUSTxPDMapping_x3602_x00 = new(0x3602, 0x00);
    public static readonly OdAddress OscilloscopeFirmwareSamplerSupported_x5031_x00 = new(0x5031, 0x00);
    public static readonly OdAddress ErrorCode_x603F_x00 = new(0x603F, 0x00);
    /// <summary>
    /// Under CiA 402, the controlword 0x6040 is written to command the drive and the statusword
    /// 0x6041 is read back for its state. 0x6060 and 0x6061 form the same pair for the mode of
    /// operation.
    /// </summary>
    public static readonly OdAddress Controlword_x6040_x00 = new(0x6040, 0x00);
    public static readonly OdAddress Statusword_x6041_x00 = new(0x6041, 0x00);
    public static readonly OdAddress ModesOfOperation_x6060_x00 = new(0x6060, 0x00);
    public static readonly OdAddress ModesOfOperationDisplay_x6061_x00 = new(0x6061, 0x00);
    public static readonly OdAddress PositionActualValue_x6064_x00 = new(0x6064, 0x00);
    public static readonly OdAddress VelocityActualValue_x606C_x00 = new(0x606C, 0x00);
    public static readonly OdAddress TargetTorque_x6071_x00 = new(0x6071, 0x00);
    public static readonly OdAddress MaxTorque_x6072_x00 = new(0x6072, 0x00);
    public static readonly OdAddress TargetPosition_x607A_x00 = new(0x607A, 0x00);
    public static readonly OdAddress ProfileVelocity_x6081_x00 = new(0x6081, 0x00);
    public static readonly OdAddress ProfileAcceleration_x6083_x00 = new(0x6083, 0x00);
    public static readonly OdAddress ProfileDeceleration_x6084_x00 = new(0x6084, 0x00);
    public static readonly OdAddress TorqueSlope_x6087_x00 = new(0x6087, 0x00);
    public static readonly OdAddress SIUnitPosition_x60A8_x00 = new(0x60A8, 0x00);
    public static readonly OdAddress SIUnitVelocity_x60A9_x00 = new(0x60A9, 0x00);
    public static readonly OdAddress TargetVelocity_x60FF_x00 = new(0x60FF, 0x00);
    public static readonly OdAddress SupportedDriveModes_x6502_x00 = new(0x6502, 0x00);
    public static readonly OdAddress DriveCatalogueNumber_x6503_x00 = new(0x6503, 0x00);

    // Values written to store, restore or boot objects; each spells its command in ASCII, low byte first.
    public const uint MagicNumber_BOOT_x746F6F62 = 0x746F6F62;
    /// <summary>
    /// Because these are const, their values are copied into each calling assembly when it is
    /// compiled. A changed value reaches a caller only when that caller is rebuilt.
    /// </summary>
    public const uint MagicNumber_LOAD_x64616F6C = 0x64616F6C;
    public const uint MagicNumber_SAVE_x65766173 = 0x65766173;
}
