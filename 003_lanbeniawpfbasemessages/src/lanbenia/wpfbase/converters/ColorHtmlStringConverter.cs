using System;
using System.Drawing;

namespace lanbenia.wpfbase.converters
{
    /// <summary>
    /// Reads a colour from its HTML text, e.g. "#FF0000", "Red" or "#80FF0000" (with alpha).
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
