using Color = System.Windows.Media.Color;

namespace lanbenia.wpfbase.utils
{
    /// <summary>
    /// Packs a WPF colour into one unsigned number (0xAARRGGBB) and back, so it can be stored as a
    /// plain value.
    /// </summary>
    public static class XmlWindowsMediaColor
    {
        public static uint ColorToUint(Color color)
        {
            return ((uint)color.A << 24) | ((uint)color.R << 16) | ((uint)color.G << 8) | color.B;
        }

        public static Color ColorFromUint(uint value)
        {
            return Color.FromArgb((byte)(value >> 24), (byte)(value >> 16), (byte)(value >> 8), (byte)value);
        }
    }
}
