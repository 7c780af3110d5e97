namespace lanbenia.pnds.model.enums;

/// <summary>
/// Data type of an object dictionary entry. The standard types carry their CANopen type codes, so
/// they convert to and from the device library's codes by value.
/// </summary>
public enum ObjectEntryDataType : ushort
{
    BOOLEAN = 0x0001,
    I8 = 0x0002,
    I16 = 0x0003,
    I32 = 0x0004,
    U8 = 0x0005,
    U16 = 0x0006,
    U32 = 0x0007,
    REAL32 = 0x0008,
    VS = 0x0009,
    OS = 0x000A,
    TIME_OF_DAY = 0x000C,
    DOMAIN = 0x000F,
    N2 = 0x0100,
    N4 = 0x0101,
    V2 = 0x0102,
    X2 = 0x0103,
    X4 = 0x0104,
    // CiA 301 gives a bit string no type code of its own: it stands with the types above.
    BIT_STRING = 0x0105
}
