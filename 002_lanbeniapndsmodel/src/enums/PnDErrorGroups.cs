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
    public static readonly ImmutableArray<PnDErrorType> OnlineOnly;

    /// <summary>
    /// Object dictionary related errors
    /// </summary>
    public static readonly ImmutableArray<PnDErrorType> OdErrors;

    /// <summary>
    /// PDO related errors
    /// </summary>
    public static readonly ImmutableArray<PnDErrorType> PdoErrors;
}
