using System.Collections.Immutable;

namespace lanbenia.pnds.model.enums;
/// <summary>
/// Groups of errors
/// </summary>
public static class PnDErrorGroups
{
    /// <summary>
    /// Errors that only apply when a drive is connected
    /// </summary>
    public static readonly ImmutableArray<PnDErrorType> OnlineOnly =
        ImmutableArray.Create(
            PnDErrorType.DeviceOdInvalidValue,
            PnDErrorType.DeviceOdTypeMismatch,
            PnDErrorType.DeviceOdNoWriteAccess,
            PnDErrorType.DeviceOdUnsupportedAccess
        );

    /// <summary>
    /// Object dictionary related errors
    /// </summary>
    public static readonly ImmutableArray<PnDErrorType> OdErrors =
        ImmutableArray.Create(
            PnDErrorType.DeviceOdInvalidValue,
            PnDErrorType.DeviceOdTypeMismatch,
            PnDErrorType.DeviceOdNoWriteAccess,
            PnDErrorType.DeviceOdUnsupportedAccess
        );

    /// <summary>
    /// PDO related errors
    /// </summary>
    public static readonly ImmutableArray<PnDErrorType> PdoErrors =
        ImmutableArray.Create(
            PnDErrorType.PdoInvalidCobId,
            PnDErrorType.PdoInvalidTransmissionType,
            PnDErrorType.PdoMappedObjectsSizeExceedsMaximum,
            PnDErrorType.PdoMappedObjectCountZero,
            PnDErrorType.PdoMappedObjectCountExceedsMaximum
        );
}
