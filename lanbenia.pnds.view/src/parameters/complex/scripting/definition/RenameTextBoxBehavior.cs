/*
 * Setting IsEnabled on a TextBox subscribes two handlers: one acts when the box becomes visible,
 * and the other intercepts Enter and Escape before the box processes them. Both read the TextBox's
 * DataContext as a ScriptNodeBaseViewModel when the event fires and do nothing for any other type.
 * Focus and selection are applied only if IsRenaming is still true when the deferred action runs.
 */
using lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lanbenia.pnds.view.parameters.complex.scripting.definition
{
    /// <summary>
    /// Focuses a <see cref="TextBox"/> with its text selected when it becomes visible while the
    /// bound <see cref="ScriptNodeBaseViewModel.IsRenaming"/> is true, and maps
    /// Enter / Escape onto the ViewModel's commit / cancel — so the inline rename flow
    /// works with no dialogs.
    /// </summary>
    public static class RenameTextBoxBehavior
    {
        public static readonly DependencyProperty IsEnabledProperty =
            DependencyProperty.RegisterAttached(
                "IsEnabled",
                typeof(bool),
                typeof(RenameTextBoxBehavior),
                new PropertyMetadata(false, OnIsEnabledChanged));

        public static void SetIsEnabled(DependencyObject element, bool value)
            => element.SetValue(IsEnabledProperty, value);

        public static bool GetIsEnabled(DependencyObject element)
            => (bool)element.GetValue(IsEnabledProperty);

        private static void OnIsEnabledChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            // Only TextBox targets are wired. On other elements the value is stored but has no
            // effect.
            if (d is not TextBox textBox)
                return;

            if ((bool)e.NewValue)
            {
                // The callback runs only when the value actually changes, so setting true again
                // cannot subscribe the handlers twice.
                textBox.IsVisibleChanged += OnIsVisibleChanged;
                textBox.PreviewKeyDown += OnPreviewKeyDown;
            }
            else
            {
                textBox.IsVisibleChanged -= OnIsVisibleChanged;
                textBox.PreviewKeyDown -= OnPreviewKeyDown;
            }
        }

        private static void OnIsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
        {
            // Only the change to visible matters. Hiding the box does nothing.
            if (sender is TextBox textBox && e.NewValue is bool b && b)
            {
                // Defer to Input priority so Focus() lands after the initial layout pass settles.
                textBox.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, new Action(() =>
                {
                    // Checked inside the deferred action because IsRenaming may be cleared, or the
                    // DataContext swapped, before it runs.
                    if (textBox.DataContext is ScriptNodeBaseViewModel vm && vm.IsRenaming)
                    {
                        textBox.Focus();
                        textBox.SelectAll();
                    }
                }));
            }
        }

        private static void OnPreviewKeyDown(object sender, KeyEventArgs e)
        {
            if (sender is not TextBox textBox || textBox.DataContext is not ScriptNodeBaseViewModel vm)
                return;

            // Marking the key handled stops it from reaching the TextBox and later handlers. Every
            // other key passes through unchanged.
            if (e.Key == Key.Enter)
            {
                vm.CommitRename();
                e.Handled = true;
            }
            else if (e.Key == Key.Escape)
            {
                vm.CancelRename();
                e.Handled = true;
            }
        }
    }
}
