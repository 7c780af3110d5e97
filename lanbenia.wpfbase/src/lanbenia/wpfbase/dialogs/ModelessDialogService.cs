/*
 * Keeps the open modeless windows in a list, and keeps a map from each window to its view model
 * where that view model can request closing. Show can bring to the front a window already showing
 * the view model. With createDialog false it can instead rebind an open window of the same view
 * model type. Otherwise it creates a new window with DialogViewLocator and registers it. The
 * lookup, activate and close methods match windows by their current DataContext. Each window
 * leaves both collections in OnWindowClosed, whether it was closed here, by its view model's
 * request or by the user.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;

namespace lanbenia.wpfbase.dialogs
{
    /// <summary>
    /// Shows view models in windows that stay open beside the main window and keeps track of them
    /// until they close. A view model that implements <see cref="IDialogRequestClose"/> closes its
    /// window by raising CloseRequested.
    /// </summary>
    public class ModelessDialogService : IModelessDialogService
    {
        /// <summary>
        /// Windows created by Show and not yet closed; each is added once, when created, and
        /// removed in OnWindowClosed.
        /// </summary>
        private readonly List<Window> _openWindows = new List<Window>();

        // The view model each window was shown for, so its CloseRequested handler can be removed
        // even when the window clears its DataContext while closing.
        private readonly Dictionary<Window, IDialogRequestClose> _closeRequesters = new Dictionary<Window, IDialogRequestClose>();

        public void Show(object viewModel, bool createDialog = true, bool topMost = false, bool asChildWindow = true)
        {
            DialogDispatcher.Invoke(() =>
            {
                // A window already showing this exact instance is only brought to the front,
                // whatever createDialog says.
                Window window = _openWindows.FirstOrDefault(open => ReferenceEquals(open.DataContext, viewModel));
                if (window == null && !createDialog)
                {
                    // With no exact match and createDialog false, the first open window whose
                    // DataContext has the same type is rebound. Its old view model is detached
                    // before the new one is attached, so the old view model's close request no
                    // longer closes it.
                    window = _openWindows.FirstOrDefault(open => open.DataContext?.GetType() == viewModel.GetType());
                    if (window == null)
                    {
                        // Nothing is shown when no window of that type is open to reuse.
                        return;
                    }
                    Detach(window);
                    window.DataContext = viewModel;
                    Attach(window, viewModel);
                }
                if (window != null)
                {
                    Activate(window);
                    return;
                }

                window = DialogViewLocator.CreateWindow(viewModel);
                // Topmost and the owner are set only for a new window; a reused or rebound window
                // keeps its earlier settings.
                window.Topmost = topMost;
                if (asChildWindow)
                {
                    window.Owner = DialogDispatcher.OwnerFor(window);
                }
                Attach(window, viewModel);
                // Closed is subscribed before the window is listed and shown, so every listed
                // window removes itself on closing.
                window.Closed += OnWindowClosed;
                _openWindows.Add(window);
                window.Show();
                window.Activate();
            });
        }

        public bool IsDialogOpen(Type viewModelType)
        {
            return DialogDispatcher.Invoke(() => WindowsOf(viewModelType).Any());
        }

        public void ActivateWindows(Type viewModelType)
        {
            DialogDispatcher.Invoke(() =>
            {
                foreach (Window window in WindowsOf(viewModelType))
                {
                    Activate(window);
                }
            });
        }

        public void CloseWindow(Type viewModelType)
        {
            DialogDispatcher.Invoke(() =>
            {
                foreach (Window window in WindowsOf(viewModelType))
                {
                    window.Close();
                }
            });
        }

        public void CloseModelessDialogs(object viewModel, object dataObject)
        {
            DialogDispatcher.Invoke(() =>
            {
                // The matches are copied with ToList because closing a window runs OnWindowClosed,
                // which removes it from _openWindows; WindowsOf copies for the same reason.
                foreach (Window window in _openWindows.Where(open => ReferenceEquals(open.DataContext, viewModel)
                             || (dataObject != null && ReferenceEquals(open.DataContext, dataObject))).ToList())
                {
                    window.Close();
                }
            });
        }

        private List<Window> WindowsOf(Type viewModelType)
        {
            // IsInstanceOfType also matches view models derived from the type and never matches a
            // null DataContext.
            return _openWindows.Where(window => viewModelType.IsInstanceOfType(window.DataContext)).ToList();
        }

        private static void Activate(Window window)
        {
            if (window.WindowState == WindowState.Minimized)
            {
                window.WindowState = WindowState.Normal;
            }
            window.Activate();
        }

        private void Attach(Window window, object viewModel)
        {
            if (viewModel is IDialogRequestClose requestClose)
            {
                requestClose.CloseRequested += OnCloseRequested;
                // One view model is kept per window; Show detaches the previous one before
                // rebinding, so no earlier view model stays subscribed.
                _closeRequesters[window] = requestClose;
            }
        }

        private void Detach(Window window)
        {
            // A window with no entry, because its view model cannot request closing, is left
            // untouched.
            if (_closeRequesters.Remove(window, out IDialogRequestClose requestClose))
            {
                requestClose.CloseRequested -= OnCloseRequested;
            }
        }

        private void OnCloseRequested(object sender, DialogCloseRequestEventArgs e)
        {
            DialogDispatcher.Invoke(() =>
            {
                // The sender is matched by reference, so every window attached to this view model
                // closes; the list is copied because closing removes map entries. The event's
                // DialogResult is not used here.
                foreach (Window window in _closeRequesters.Where(pair => ReferenceEquals(pair.Value, sender)).Select(pair => pair.Key).ToList())
                {
                    window.Close();
                }
            });
        }

        private void OnWindowClosed(object sender, EventArgs e)
        {
            Window window = (Window)sender;
            // The handler unsubscribes itself and the window leaves both collections, so lookups
            // no longer find a closed window.
            window.Closed -= OnWindowClosed;
            Detach(window);
            _openWindows.Remove(window);
        }
    }
}
