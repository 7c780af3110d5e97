namespace lanbenia.pnds.model.enums;

/// <summary>
/// Error kinds an element of the project tree can carry. The second names of a value are the
/// names other parts set or clear the same error under.
/// </summary>
public enum PnDErrorType
{
    None = 0,
    InputValueError,
    ValidationConflict,
    DeviceOdInvalidValue,
    DeviceOdTypeMismatch,
    DeviceOdNoWriteAccess,
    DeviceOdUnsupportedAccess,
    PdoInvalidCobId,
    PdoInvalidTransmissionType,
    PdoMappedObjectsSizeExceedsMaximum,
    PdoMappedObjectCountZero,
    PdoMappedObjectCountExceedsMaximum,
    NoNegativeNumber,
    ValueTooLargeOrSmall,
    IllegalSafeValue,
    InvalidAlarmConfiguration,

    // A value that cannot be parsed.
    SyntaxError = InputValueError,
    InvalidFormat = InputValueError,
    IllegalValue = InputValueError,

    // Safe value and validation conflicts.
    Conflict = ValidationConflict,
    ValidationError = ValidationConflict,
    Local_OD_ValueValidationFailed = ValidationConflict,

    // SDO abort codes of the device, as the communication service names them.
    OdParameterValueImmutable = DeviceOdInvalidValue,
    OdAccessVolatileOd = DeviceOdTypeMismatch,
    OdWriteRoObject = DeviceOdNoWriteAccess,
    OdProtocolError = DeviceOdUnsupportedAccess,

    NegativeNumber = NoNegativeNumber,
    InvalidPropertyValue = ValueTooLargeOrSmall,
    SafeValues = IllegalSafeValue
}
