using System;
using System.Globalization;
using System.Windows;
using System.Windows.Data;

namespace lanbenia.wpfbase.converters
{
    /// <summary>
    /// Shows an integer as hex text with the prefix "0x" and at least two upper-case digits
    /// (10 gives "0x0A", 0x2010 gives "0x2010"), and reads such text back.
    /// </summary>
    public class IntToHexConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }
            try
            {
                long number = System.Convert.ToInt64(value, CultureInfo.InvariantCulture);
                return "0x" + number.ToString("X2", CultureInfo.InvariantCulture);
            }
            catch (Exception)
            {
                return DependencyProperty.UnsetValue;
            }
        }

        /// <summary>
        /// Reads hex text with or without "0x" into the target type (an int when the target is
        /// not numeric); text that is no hex number gives <see cref="DependencyProperty.UnsetValue"/>.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            string text = value?.ToString()?.Trim();
            if (string.IsNullOrEmpty(text))
            {
                return DependencyProperty.UnsetValue;
            }
            if (text.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
            {
                text = text.Substring(2);
            }
            if (!long.TryParse(text, NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out long number))
            {
                return DependencyProperty.UnsetValue;
            }
            Type type = Nullable.GetUnderlyingType(targetType ?? typeof(int)) ?? targetType ?? typeof(int);
            try
            {
                return type == typeof(string) || type == typeof(object) || !type.IsPrimitive
                    ? (int)number
                    : System.Convert.ChangeType(number, type, CultureInfo.InvariantCulture);
            }
            catch (OverflowException)
            {
                return DependencyProperty.UnsetValue;
            }
        }
    }
}
