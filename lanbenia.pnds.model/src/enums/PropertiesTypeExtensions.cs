/*
 * Converts PropertiesType values to display text and back. The two directions use different
 * sources. Translation reads resources keyed by the plain member name, while reverse lookup
 * compares Description attributes. A translated string is therefore found only if it equals the
 * attribute text.
 */
using lanbenia.pnds.model.Properties;
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace lanbenia.pnds.model.enums;

public static class PropertiesTypeExtensions
{
    public static string GetDescriptionTranslated(this PropertiesType type)
    {
        string? resourceValue = Properties.Resources.ResourceManager.GetString(type.ToString());

        // Only null or empty counts as missing, so a whitespace-only resource entry is returned as
        // it is.
        return !string.IsNullOrEmpty(resourceValue)
            ? resourceValue
            : $"[{type}]";
    }

    /// <summary>
    /// Retrieves the specific PropertiesType enum value from the PropertiesType description.
    /// </summary>
    public static PropertiesType? GetTypeFromDescription(string targetKey)
    {
        if (string.IsNullOrWhiteSpace(targetKey))
            return null;

        // Enum.GetValues returns members sorted by underlying value, so if two descriptions match,
        // the first in that order wins.
        foreach (PropertiesType enumValue in Enum.GetValues(typeof(PropertiesType)))
        {
            DescriptionAttribute[]? attributes = (DescriptionAttribute[])enumValue.GetType()
                .GetField(enumValue.ToString())
                .GetCustomAttributes(typeof(DescriptionAttribute), false);

            // A member without a Description attribute is matched by its own name, ignoring case.
            string description = attributes.Length > 0 ? attributes[0].Description : enumValue.ToString();

            if (string.Equals(description, targetKey, StringComparison.OrdinalIgnoreCase))
                return enumValue;
        }
        return null;
    }
}
