using System;
using System.Threading.Tasks;
using Microsoft.Web.WebView2.Wpf;
using Serilog;

namespace lanbenia.pnds.view.modules.nanoj.codeeditor
{
    /// <summary>
    /// Executes JavaScript in a <see cref="WebView2"/> only if the host is still usable.
    /// Failures caused by a host that is no longer usable are logged and reported as false
    /// instead of being thrown.
    /// </summary>
    public static class GuardedScriptExecution
    {
        /// <summary>
        /// Executes the given script only if the host is still fully initialized.
        /// </summary>
        public static Task<bool> TryExecuteScriptAsync(WebView2 webView, string script)
        {
            // The method group binds to this webView, so the script always runs on the view that
            // was checked.
            return TryRunAsync(webView, script, webView.ExecuteScriptAsync);
        }

        /// <summary>
        /// Runs the supplied routine only if the host is still usable. Otherwise the routine is skipped.
        /// </summary>
        public static Task<bool> TryRunAsync(WebView2 webView, string script, Func<string, Task> runAsync)
        {
            return TryRunAsync(
                script,
                () => webView.CoreWebView2 != null,
                () => webView.EnsureCoreWebView2Async(),
                runAsync);
        }

        /// <summary>
        /// Initializes the host if it is not initialized yet, then runs the routine.
        /// Returns false if the script is empty, the host could not be initialized,
        /// or the host became unusable while running the routine.
        /// </summary>
        public static async Task<bool> TryRunAsync(
            string script,
            Func<bool> isInitialized,
            Func<Task> ensureInitializedAsync,
            Func<string, Task> runAsync)
        {
            // A null or empty script never initializes the view and always yields false.
            if (string.IsNullOrEmpty(script))
            {
                return false;
            }
            try
            {
                if (!isInitialized())
                {
                    await ensureInitializedAsync();
                }
                // Checked again after initialization because the attempt may finish without
                // producing a core, for example when the view is being closed.
                if (!isInitialized())
                {
                    Log.Debug("NanoJ editor: the WebView2 is not initialized; JavaScript command skipped.");
                    return false;
                }
                await runAsync(script);
                return true;
            }
            catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Tells apart an expected failure from a closed view (debug) from a failure on a
                // live view (warning). The probe runs inside the catch, so it must not throw.
                if (IsStillInitialized(isInitialized))
                {
                    Log.Warning(e, "NanoJ editor: JavaScript command failed although the WebView2 is initialized.");
                }
                else
                {
                    Log.Debug(e, "NanoJ editor: the WebView2 is no longer usable; JavaScript command skipped.");
                }
                return false;
            }
        }

        private static bool IsStillInitialized(Func<bool> isInitialized)
        {
            try
            {
                return isInitialized();
            }
            catch (Exception e) when (e is ObjectDisposedException || e is InvalidOperationException)
            {
                // Probing the host can itself throw once it is disposed; treat that the same as
                // not initialized rather than letting it escape from the catch block.
                return false;
            }
        }
    }
}
