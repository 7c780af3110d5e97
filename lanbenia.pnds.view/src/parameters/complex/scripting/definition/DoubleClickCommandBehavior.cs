/*
 * Attached properties store a command and its parameter on an element. Setting Command hooks a
 * left-button handler that reacts only to a double-click. That handler reads both values from the
 * element at click time, checks CanExecute, and queues the call on the element's dispatcher,
 * checking CanExecute again before it runs.
 */
using System;
using System.Windows;
using System.Windows.Input;

namespace lanbenia.pnds.view.parameters.complex.scripting.definition
{
    /// <summary>
    /// Invokes an <see cref="ICommand"/> with its <c>CommandParameter</c> when the element it is
    /// attached to is double-clicked (left mouse button).
    /// </summary>
    public static class DoubleClickCommandBehavior
    {
        /// <summary>
        /// Changes rewire the mouse handler through OnCommandChanged. The parameter property has no
        /// callback, so the two can be set in either order; the parameter is only read when a click
        /// arrives.
        /// </summary>
        public static readonly DependencyProperty CommandProperty =
            DependencyProperty.RegisterAttached(
                "Command",
                typeof(ICommand),
                typeof(DoubleClickCommandBehavior),
                new PropertyMetadata(null, OnCommandChanged));

        public static readonly DependencyProperty CommandParameterProperty =
            DependencyProperty.RegisterAttached(
                "CommandParameter",
                typeof(object),
                typeof(DoubleClickCommandBehavior),
                new PropertyMetadata(null));

        public static void SetCommand(DependencyObject element, ICommand value)
            => element.SetValue(CommandProperty, value);

        public static ICommand GetCommand(DependencyObject element)
            => (ICommand)element.GetValue(CommandProperty);

        public static void SetCommandParameter(DependencyObject element, object value)
            => element.SetValue(CommandParameterProperty, value);

        public static object GetCommandParameter(DependencyObject element)
            => element.GetValue(CommandParameterProperty);

        private static void OnCommandChanged(DependencyObject d, DependencyPropertyChangedEventArgs e)
        {
            if (d is not UIElement element)
                return;

            // Removing first keeps at most one handler when one command replaces another, because
            // removing a handler that is not attached does nothing. Null or a non-command value
            // leaves no handler.
            element.MouseLeftButtonDown -= OnMouseLeftButtonDown;
            if (e.NewValue is ICommand)
                element.MouseLeftButtonDown += OnMouseLeftButtonDown;
        }

        private static void OnMouseLeftButtonDown(object sender, MouseButtonEventArgs e)
        {
            // ClickCount is 1 on the first press and 2 on the second, so single and triple clicks
            // are ignored.
            if (e.ClickCount != 2 || sender is not UIElement element)
                return;

            ICommand command = GetCommand(element);
            object parameter = GetCommandParameter(element);
            if (command == null || !command.CanExecute(parameter))
                return;

            // Marks the press as handled so no other double-click handling runs, then executes
            // the command once the current input has been processed.
            e.Handled = true;
            element.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Input, (Action)(() =>
            {
                // Checked again because the command's state can change between the click and the
                // deferred run.
                if (command.CanExecute(parameter))
                    command.Execute(parameter);
            }));
        }
    }
}
