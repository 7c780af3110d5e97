/*
 * Three border brush choices, stored as bytes.
 */
namespace lanbenia.pnds.model.enums
{
    public enum BorderBrushValues : byte
    {
        /// <summary>
        /// Zero, so unset values default to this.
        /// </summary>
        PrimaryBrush,
        WarningBrush,
        ErrorBrush,
    }

}
