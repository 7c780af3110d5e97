using System;
using System.Diagnostics;

namespace lanbenia.pnds.view.application.startup;

/// <summary>
/// Opens the links shown in the start-up and settings texts.
/// </summary>
public static class HtmlLinkTextBehavior
{
    /// <summary>
    /// Opens the address in the system's default browser.
    /// </summary>
    public static void OpenInBrowser(Uri uri)
    {
        Process.Start(new ProcessStartInfo(uri.AbsoluteUri) { UseShellExecute = true });
    }
}
