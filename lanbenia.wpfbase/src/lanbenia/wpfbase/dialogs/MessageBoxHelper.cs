/*
 * Shows a WPF message box from any thread and returns the user's choice. Without an Application it
 * shows an unowned box directly. Otherwise it shows the box owned by the main window, on the
 * dispatcher thread.
 */
using System;
using System.Windows;

namespace lanbenia.wpfbase.dialogs
{
    public static class MessageBoxHelper
    {
        public static MessageBoxResult Show(string message, string caption = "", MessageBoxButton button = MessageBoxButton.OK, MessageBoxImage icon = MessageBoxImage.None)
        {
            MessageBoxResult ret;
            try
            {
                ret = MessageBoxResult.None;
                if (Application.Current == null)
                {
                    return MessageBox.Show(message, caption, button, icon);
                }

                // Dispatcher.Invoke runs synchronously, so ret holds the user's answer before the
                // return below.
                if (!Application.Current.Dispatcher.CheckAccess())
                {
                    Application.Current.Dispatcher.Invoke(() =>
                    {
                        ret = MessageBox.Show(Application.Current.MainWindow, message, caption, button, icon);
                    });
                }
                else
                {
                    ret = MessageBox.Show(Application.Current.MainWindow, message, caption, button, icon);
                }
                return ret;
            }
            catch (Exception)
            {
            }
            // Reached only when showing the box threw, since the exception is swallowed above.
            return MessageBoxResult.None;
        }
    }
}
