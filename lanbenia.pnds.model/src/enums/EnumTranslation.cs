/*
 * Builds display text for enum values. It looks first in the project resources, then in a
 * Description attribute, and last falls back to the member name in brackets.
 */
using System.ComponentModel;
using System.Reflection;
using System.Resources;

namespace lanbenia.pnds.model.enums
{
    internal static class EnumTranslation
    {
        /// <summary>
        /// For enum type Foo and member Bar the key is "Foo_Bar".
        /// </summary>
        internal static string GetResourceKey<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            return $"{typeof(TEnum).Name}_{value}";
        }

        internal static string? GetDescriptionTranslated<TEnum>(TEnum value) where TEnum : struct, Enum
        {
            string name = value.ToString();
            string? resourceValue = Properties.Resources.ResourceManager.GetString(GetResourceKey(value));
            // GetField finds nothing for a value that is not a single named member, such as an
            // undefined number. The description is then null and the numeric text becomes the
            // fallback.
            DescriptionAttribute? descriptionAttribute = typeof(TEnum)
                .GetField(name)
                ?.GetCustomAttribute<DescriptionAttribute>(false);
            return SelectDisplayText(resourceValue, descriptionAttribute?.Description, name);
        }

        /// <summary>
        /// Whitespace-only text counts as missing here, so blank resource entries fall through to
        /// the next source.
        /// </summary>
        internal static string? SelectDisplayText(string? resourceValue, string? description, string name)
        {
            if (!string.IsNullOrWhiteSpace(resourceValue))
                return resourceValue;
            if (!string.IsNullOrWhiteSpace(description))
                return description;
            return "[" + name + "]";
        }
    }
}
