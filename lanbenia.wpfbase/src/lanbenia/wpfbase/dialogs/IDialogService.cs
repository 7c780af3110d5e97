namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Modal dialogs for view models.
    /// </summary>
    public interface IDialogService
    {
        /// <summary>
        /// Shows the view of the view model modally and returns its dialog result.
        /// </summary>
        bool? ShowDialog(object viewModel);

        /// <summary>
        /// Shows a message, with a "do not show again" check box when asked; returns whether the
        /// box was ticked.
        /// </summary>
        bool ShowMessage(string caption, string message, bool showCheckBox);
    }
}
