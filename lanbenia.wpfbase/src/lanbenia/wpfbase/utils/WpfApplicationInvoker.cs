using System;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Threading;

namespace lanbenia.wpfbase.utils
{
    /// <summary>
    /// Runs code on the WPF application's dispatcher (the UI thread). Without a WPF application
    /// there is no dispatcher, so the code runs at once on the calling thread.
    /// </summary>
    public static class WpfApplicationInvoker
    {
        /// <summary>
        /// Runs the action on the UI thread and returns when it has run. On the UI thread itself
        /// the action runs directly.
        /// </summary>
        public static void Invoke(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null || dispatcher.CheckAccess())
            {
                action();
                return;
            }
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// Queues the action on the UI thread and returns at once, also when called on the UI
        /// thread; the returned task completes when the action has run.
        /// </summary>
        public static Task InvokeAsync(Action action)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                action();
                return Task.CompletedTask;
            }
            return dispatcher.InvokeAsync(action).Task;
        }

        /// <summary>
        /// Queues the asynchronous function on the UI thread; the returned task completes when
        /// the task the function returns has completed.
        /// </summary>
        public static Task InvokeAsync(Func<Task> function)
        {
            Dispatcher dispatcher = Application.Current?.Dispatcher;
            if (dispatcher == null)
            {
                return function();
            }
            return dispatcher.InvokeAsync(function).Task.Unwrap();
        }
    }
}
