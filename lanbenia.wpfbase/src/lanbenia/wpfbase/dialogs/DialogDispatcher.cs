using System;
using System.Windows;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Runs dialog code on the UI thread: WPF windows may only be touched there, and the services
    /// are also called from background tasks.
    /// </summary>
    internal static class DialogDispatcher
    {
        public static T Invoke<T>(Func<T> action)
        {
            Application application = Application.Current;
            if (application == null || application.Dispatcher.CheckAccess())
            {
                return action();
            }
            return application.Dispatcher.Invoke(action);
        }

        public static void Invoke(Action action)
        {
            Invoke(() =>
            {
                action();
                return true;
            });
        }

        /// <summary>
        /// The main window as owner for a dialog; an owner must already be shown.
        /// </summary>
        public static Window OwnerFor(Window window)
        {
            Window mainWindow = Application.Current?.MainWindow;
            return mainWindow != null && mainWindow != window && mainWindow.IsLoaded ? mainWindow : null;
        }
    }
}
