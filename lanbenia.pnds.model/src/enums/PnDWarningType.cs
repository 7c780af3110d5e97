namespace lanbenia.pnds.model.enums;

/// <summary>
/// Warning kinds an element of the project tree can carry. The second names of a value are the
/// names other parts set or test the same warning under.
/// </summary>
public enum PnDWarningType
{
    None = 0,
    DeviceOdDoesNotExist,
    DeviceOdNoReadAccess,

    // The object is missing in the device OD (SDO abort "object does not exist").
    OdObjectNotSupported = DeviceOdDoesNotExist,
    DictionaryNotSupported = DeviceOdDoesNotExist,
    FailSafe = DeviceOdDoesNotExist,
    SafeValues = DeviceOdDoesNotExist,

    // SDO abort "attempt to read a write only object".
    OdStringNotNullTerminated = DeviceOdNoReadAccess
}
