using System;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Windows for view models that stay open beside the main window.
    /// </summary>
    public interface IModelessDialogService
    {
        /// <summary>
        /// Shows the view of the view model in its own window. With createDialog false no new
        /// window is opened: an open one of the same view model type is used for it.
        /// </summary>
        void Show(object viewModel, bool createDialog = true, bool topMost = false, bool asChildWindow = true);

        bool IsDialogOpen(Type viewModelType);

        void ActivateWindows(Type viewModelType);

        void CloseWindow(Type viewModelType);

        /// <summary>
        /// Closes the windows showing the view model or the data object.
        /// </summary>
        void CloseModelessDialogs(object viewModel, object dataObject);
    }
}
