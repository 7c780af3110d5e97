namespace lanbenia.wpfbase.converters
{
    /// <summary>
    /// Converts between System.Drawing and WPF (System.Windows.Media) colours.
    /// </summary>
    public static class CustomColorConverter
    {
        public static System.Windows.Media.Color ToSWMColor(System.Drawing.Color color)
        {
            return System.Windows.Media.Color.FromArgb(color.A, color.R, color.G, color.B);
        }
    }
}
