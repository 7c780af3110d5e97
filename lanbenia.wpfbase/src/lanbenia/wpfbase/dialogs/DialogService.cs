/*
 * Builds a modal window and shows it on the UI thread through DialogDispatcher. The window comes
 * either from a view model, through DialogViewLocator, or from a message and an optional check box
 * built in code. The owner comes from DialogDispatcher.OwnerFor. For a view model that can request
 * closing, a handler is attached before ShowDialog and removed in a finally block once ShowDialog
 * returns, so the view model's event no longer refers to the closed window.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lanbenia.wpfbase.controls;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Shows view models in modal windows owned by the main window. A view model that implements
    /// <see cref="IDialogRequestClose"/> closes its window by raising CloseRequested.
    /// </summary>
    public class DialogService : IDialogService
    {
        public bool? ShowDialog(object viewModel)
        {
            return DialogDispatcher.Invoke(() =>
            {
                Window window = DialogViewLocator.CreateWindow(viewModel);
                window.Owner = DialogDispatcher.OwnerFor(window);
                // Without an owner the window is centred on the screen, overriding any startup
                // location the located window had set.
                if (window.Owner == null)
                {
                    window.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                }

                EventHandler<DialogCloseRequestEventArgs> handler = (sender, e) =>
                {
                    // Setting the result of a modal window closes it.
                    if (e.DialogResult.HasValue)
                    {
                        window.DialogResult = e.DialogResult;
                    }
                    else
                    {
                        window.Close();
                    }
                };
                IDialogRequestClose requestClose = viewModel as IDialogRequestClose;
                if (requestClose != null)
                {
                    requestClose.CloseRequested += handler;
                }
                try
                {
                    // ShowDialog blocks until the window closes; if it throws, the finally block
                    // still removes the handler.
                    return window.ShowDialog();
                }
                finally
                {
                    if (requestClose != null)
                    {
                        requestClose.CloseRequested -= handler;
                    }
                }
            });
        }

        public bool ShowMessage(string caption, string message, bool showCheckBox)
        {
            return DialogDispatcher.Invoke(() =>
            {
                // The check box is always added to the panel but is collapsed when not asked for;
                // it then stays unticked, so the method returns false.
                CheckBox checkBox = new CheckBox
                {
                    Content = "Do not show this message again",
                    Margin = new Thickness(0, 12, 0, 0),
                    Visibility = showCheckBox ? Visibility.Visible : Visibility.Collapsed
                };
                // With both IsDefault and IsCancel set, Enter and Escape both act on this one
                // button.
                Button okButton = new Button
                {
                    Content = "OK",
                    IsDefault = true,
                    IsCancel = true,
                    MinWidth = 80,
                    Margin = new Thickness(0, 12, 0, 0),
                    HorizontalAlignment = HorizontalAlignment.Right
                };
                StackPanel panel = new StackPanel { Margin = new Thickness(16) };
                panel.Children.Add(new TextBlock { Text = message, TextWrapping = TextWrapping.Wrap, MaxWidth = 480 });
                panel.Children.Add(checkBox);
                panel.Children.Add(okButton);

                DialogWindow window = new DialogWindow
                {
                    Title = caption,
                    Content = panel,
                    SizeToContent = SizeToContent.WidthAndHeight,
                    ResizeMode = ResizeMode.NoResize,
                    WindowStartupLocation = WindowStartupLocation.CenterOwner
                };
                window.Owner = DialogDispatcher.OwnerFor(window);
                okButton.Click += (sender, e) => window.DialogResult = true;
                window.ShowDialog();
                // The return reports only the check box, however the window was closed.
                return checkBox.IsChecked == true;
            });
        }
    }
}
