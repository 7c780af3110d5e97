/*
 * Groups PnDWarningType members into two read-only sets, both holding DeviceOdDoesNotExist and
 * DeviceOdNoReadAccess.
 */
using System.Collections.Immutable;

namespace lanbenia.pnds.model.enums
{
    public static class PnDWarningGroups
    {
        /// <summary>
        /// An ImmutableArray cannot change after creation, so callers share this field without
        /// copying.
        /// </summary>
        public static readonly ImmutableArray<PnDWarningType> OnlineOnly =
            ImmutableArray.Create(
                PnDWarningType.DeviceOdDoesNotExist,
                PnDWarningType.DeviceOdNoReadAccess
            );

        public static readonly ImmutableArray<PnDWarningType> OdWarnings =
            ImmutableArray.Create(
                PnDWarningType.DeviceOdDoesNotExist,
                PnDWarningType.DeviceOdNoReadAccess
            );
    }
}
