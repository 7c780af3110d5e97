/*
 * Maps product-type strings to fixed category names, and answers whether a category counts as
 * unknown and whether it needs a motor.
 */
using System;

namespace lanbenia.pnds.viewmodel.application.startup.guided;

internal static class DeviceCategories
{
    public const string Controller = "Controller";
    public const string PdMotor = "PD Motor";
    public const string Motor = "Motor";
    public const string Unknown = "UNKNOWN";

    public static string FromProductType(string productType)
    {
        // Matching is exact and case-sensitive. Only "P&D-Motor" is renamed, while Controller and
        // Motor pass through unchanged. Any other value, including null, becomes Unknown.
        return productType switch
        {
            Controller => Controller,
            "P&D-Motor" => PdMotor,
            Motor => Motor,
            _ => Unknown
        };
    }

    public static bool IsUnknown(string category)
    {
        return string.IsNullOrWhiteSpace(category) || string.Equals(category, Unknown, StringComparison.OrdinalIgnoreCase);
    }

    public static bool RequiresMotor(string category)
    {
        // The Controller test is case-sensitive, but the unknown test ignores case and also
        // accepts null or blank text.
        return category == Controller || IsUnknown(category);
    }
}
