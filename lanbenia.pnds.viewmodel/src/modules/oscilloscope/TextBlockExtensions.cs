/*
 * Measures the size a string would take when rendered in a TextBlock's font family, style, weight,
 * stretch and size. It uses the current culture, left-to-right flow and a pixels-per-dip value of
 * 1. The brush does not affect the measured size.
 */
using System.Globalization;
using System.Windows.Controls;
using System.Windows;
using System.Windows.Media;

namespace lanbenia.pnds.viewmodel.modules.oscilloscope
{
    public static class TextBlockExtensions
    {
        public static Size MeasureString(this TextBlock textBlock, string candidate)
        {
            var formattedText = new FormattedText(
                    candidate,
                    CultureInfo.CurrentCulture,
                    FlowDirection.LeftToRight,
                    new Typeface(textBlock.FontFamily, textBlock.FontStyle, textBlock.FontWeight, textBlock.FontStretch),
                    textBlock.FontSize,
                    Brushes.Black,
                    new NumberSubstitution(),
                    1);

            return new Size(formattedText.Width, formattedText.Height);
        }
    }
}
