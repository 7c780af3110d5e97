using System;
using System.Drawing;

namespace lanbenia.wpfbase.converters
{
    /// <summary>
    /// Reads a colour from its HTML text, e.g. "#FF0000" or "Red", as ColorTranslator.ToHtml writes it.
    /// </summary>
    public static class ColorHtmlStringConverter
    {
        /// <summary>
        /// Returns <see cref="Color.Empty"/> when the text is empty or no colour.
        /// </summary>
        public static Color ConvertColorFromString(string colorString)
        {
            if (string.IsNullOrWhiteSpace(colorString))
            {
                return Color.Empty;
            }
            try
            {
                return ColorTranslator.FromHtml(colorString.Trim());
            }
            catch (Exception)
            {
                return Color.Empty;
            }
        }
    }
}
