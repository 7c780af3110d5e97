/*
 * Maps the two PnDWarningType members to localized resource text. Any other value, such as an
 * integer cast to the enum, throws ArgumentException with a localized message.
 */
using lanbenia.pnds.model.Properties;
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class PnDWarningTypeExtensions
{
    public static string GetDescription(this PnDWarningType warning)
    {
        return warning switch
        {
            PnDWarningType.DeviceOdDoesNotExist => Properties.Resources.PnDWarningTypeExtensions_GetDescription_Not_present_in_the_device_OD,
            PnDWarningType.DeviceOdNoReadAccess => Properties.Resources.PnDWarningTypeExtensions_GetDescription_Read_access_is_not_supported,
            _ => throw new ArgumentException(Properties.Resources.PnDWarningTypeExtensions_GetDescription_Invalid_PnDWarningType),
        };
    }
}
