namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// A dialog shown modally.
    /// </summary>
    public interface IDialog : IBaseDialog
    {
        bool? ShowDialog();
    }
}
