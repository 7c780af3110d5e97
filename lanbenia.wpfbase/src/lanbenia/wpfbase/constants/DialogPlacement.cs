using System.Windows;

namespace lanbenia.wpfbase.constants
{
    /// <summary>
    /// Where a dialog opens.
    /// </summary>
    public static class DialogPlacement
    {
        /// <summary>
        /// Centres the window over the application's main window while that is shown in normal
        /// size, over the work area while it is maximized, and on the screen otherwise (no main
        /// window, the window is the main window, or the window has no fixed size yet).
        /// </summary>
        public static void CenterOnMainWindowOrScreen(Window window)
        {
            Window mainWindow = Application.Current?.MainWindow;
            if (mainWindow == null || mainWindow == window || !mainWindow.IsVisible
                || mainWindow.WindowState == WindowState.Minimized
                || double.IsNaN(window.Width) || double.IsNaN(window.Height))
            {
                window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                return;
            }

            Rect bounds = mainWindow.WindowState == WindowState.Maximized
                ? SystemParameters.WorkArea
                : new Rect(mainWindow.Left, mainWindow.Top, mainWindow.ActualWidth, mainWindow.ActualHeight);
            window.WindowStartupLocation = WindowStartupLocation.Manual;
            window.Left = bounds.Left + (bounds.Width - window.Width) / 2;
            window.Top = bounds.Top + (bounds.Height - window.Height) / 2;
        }
    }
}
