/*
 * Maps each PnDErrorType member to its localized message from the project resources, so callers
 * get text in the user's language instead of enum names. Any member the switch does not list
 * throws ArgumentException with a localized message instead of returning text. This covers a newly
 * added member and an integer cast to the enum.
 */
using lanbenia.pnds.model.Properties;
using System.Resources;

namespace lanbenia.pnds.model.enums
{
    public static class PnDErrorTypeExtensions
    {
        public static string GetDescription(this PnDErrorType error)
        {
            // Each arm reads a resource property, so the text follows the resource culture in
            // effect at each call; nothing is cached. The last two members reuse strings stored
            // under PnDWarningTypeExtensions keys, so editing those resource entries changes this
            // text as well.
            return error switch
            {
                PnDErrorType.InputValueError => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Input_value_error,
                PnDErrorType.ValidationConflict => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Validation_conflict,
                PnDErrorType.DeviceOdInvalidValue => Properties.Resources.PnDErrorTypeExtensions_GetDescription_The_value_is_out_of_range,
                PnDErrorType.DeviceOdTypeMismatch => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Type_doesn_t_correspond_to_the_device_OD,
                PnDErrorType.DeviceOdNoWriteAccess => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Write_access_doesn_t_correspond_to_the_device_OD,
                PnDErrorType.DeviceOdUnsupportedAccess => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Unsupported_access_to_the_device_OD,
                PnDErrorType.PdoInvalidCobId => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Invalid_PDO_COB_ID,
                PnDErrorType.PdoInvalidTransmissionType => Properties.Resources.PnDErrorTypeExtensions_GetDescription_Invalid_PDO_transmission_type,
                PnDErrorType.PdoMappedObjectsSizeExceedsMaximum => Properties.Resources.PnDErrorTypeExtensions_GetDescription_PDO_mapped_objects_size_exceeds_the_maximum_PDO_length,
                PnDErrorType.PdoMappedObjectCountZero => Properties.Resources.PnDErrorTypeExtensions_GetDescription_PDO_mapping_must_include_at_least_one_object,
                PnDErrorType.PdoMappedObjectCountExceedsMaximum => Properties.Resources.PnDErrorTypeExtensions_GetDescription_PDO_mapped_objects_must_be_less_or_equal_to_8,
                PnDErrorType.NoNegativeNumber => Properties.Resources.PnDWarningTypeExtensions_GetDescription_NoNegativeNumber,
                PnDErrorType.ValueTooLargeOrSmall => Properties.Resources.PnDWarningTypeExtensions_GetDescription_ValueTooLargeOrSmall,
                _ => throw new ArgumentException(Properties.Resources.PnDErrorTypeExtensions_GetDescription_Invalid_PnDErrorType),
            };
        }
    }
}
