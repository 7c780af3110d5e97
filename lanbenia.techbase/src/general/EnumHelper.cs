using System.ComponentModel;
using System.Globalization;
using System.Reflection;
using System.Xml.Serialization;

namespace lanbenia.techbase.general
{
    /// <summary>
    /// Helper class for enumerations.
    /// </summary>
    public static class EnumHelper
    {
        /// <summary>
        /// Gets an attribute on an enum field value
        /// </summary>
        /// <typeparam name="T"> The type of the attribute you want to retrieve</typeparam>
        /// <param name="enumVal">The enum value</param>
        /// <returns>The attribute of type T that exists on the enum value
        ///     <example>string desc = myEnumVariable.GetAttributeOfType&lt;DescriptionAttribute&gt;().Description;</example>
        /// </returns>
        public static T GetAttributeOfType<T>(this Enum enumVal) where T : Attribute
        {
            ArgumentNullException.ThrowIfNull(enumVal);

            var type = enumVal.GetType();
            // Only named single members work. An undefined or combined flags value gives a
            // ToString that GetMember cannot find, and memInfo[0] throws.
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(T), false);

            if (attributes.Length == 0)
            {
                // Null when the member lacks the attribute.
                return default(T)!;
            }

            return (T)attributes[0];
        }

        /// <summary>
        /// Gets enum description
        /// </summary>
        /// <param name="value">The enum value</param>
        /// <returns>Enum description</returns>
        public static string Descripion(this Enum value)
        {
            // Priority is DescriptionAttribute, then XmlEnum name, then the member name
            // title-cased in the current culture with underscores removed: MOTOR_SPEED gives
            // "Motorspeed".
            if (value == null) { return string.Empty; }
            var type = value.GetType();
            var name = value.ToString();
            var fieldInfo = type.GetField(name);
            var attributes = fieldInfo.GetCustomAttributes(typeof(DescriptionAttribute), false);
            TextInfo textInfo;
            if (attributes.Any())
                return (attributes[0] as DescriptionAttribute).Description;
            attributes = fieldInfo.GetCustomAttributes(typeof(XmlEnumAttribute), false);
            if (attributes.Any())
                return (attributes[0] as XmlEnumAttribute).Name;
            textInfo = System.Globalization.CultureInfo.CurrentCulture.TextInfo;
            return textInfo.ToTitleCase(textInfo.ToLower(name.Replace("_", "")));
        }

        /// <summary>
        /// Gets the description of an Enum
        /// </summary>
        /// <param name="enumVal">enum value</param>
        /// <example> string desc = myEnumVariable.GetDescription();</example>
        /// <returns>The value of a DescriptionAttribute. Empty if missing.</returns>
        public static string GetDescription(this Enum enumVal)
        {
            ArgumentNullException.ThrowIfNull(enumVal);

            var type = enumVal.GetType();
            var memInfo = type.GetMember(enumVal.ToString());
            var attributes = memInfo[0].GetCustomAttributes(typeof(DescriptionAttribute), false);

            if (attributes.Length == 0)
            {
                return string.Empty;
            }

            // Unlike Descripion, a missing attribute gives an empty string, not the name.
            return ((DescriptionAttribute)attributes[0]).Description;
        }

        public static T GetValueFromDescription<T>(string description)
        {
            var type = typeof(T);
            if (!type.IsEnum)
            {
                throw new InvalidOperationException();
            }

            FieldInfo[] fields = type.GetFields();
            foreach (var field in fields)
            {
                // Fields with a DescriptionAttribute match only by description; the others match
                // by name. Comparison is case-sensitive, and no match gives default(T).
                if (Attribute.GetCustomAttribute(field, typeof(DescriptionAttribute)) is DescriptionAttribute attribute)
                {
                    if (attribute.Description == description)
                        return (T)field.GetValue(null)!;
                }
                else
                {
                    if (field.Name == description)
                        return (T)field.GetValue(null)!;
                }
            }
            return default(T)!;
        }

        public static IEnumerable<KeyValuePair<object, string>> AllValuesAndDescriptions(Type type)
        {
            return Enum.GetValues(type).Cast<Enum>().Select(e => new KeyValuePair<object, string>(e, Descripion(e))).ToList();
        }

        /// <summary>
        /// Gets a list of key value pairs with the first element is the enum value and the second element is the description
        /// </summary>
        public static List<KeyValuePair<int,string>> CreateKeyValuePairList<T>() where T : Enum
        {
            var values = Enum.GetValues(typeof(T));
            
            var members = values.Cast<T>().ToList();
            int nCount = values.Length;
            List<KeyValuePair<int, string>> listKeyValues = new List<KeyValuePair<int, string>>();
            for (int i = 0; i < nCount; i++)
            {
                // The unboxing cast requires an int underlying type; any other underlying type
                // throws InvalidCastException.
                int eValue = (int)values.GetValue(i)!;
                // values and members come from the same GetValues call, so index i refers to the same
                // member in both.
                string desc = EnumHelper.GetDescription(members[i]);
                listKeyValues.Add(new KeyValuePair<int, string>(eValue, desc));
            }

            return listKeyValues;
        }
    }
}
