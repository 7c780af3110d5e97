namespace lanbenia.pnds.viewmodel.parameters.complex.scripting;

using System;
using System.Globalization;

// Formats script console lines: an HH:mm:ss timestamp followed by the message.
internal static class ScriptConsoleLine
{
    internal const string TimeFormat = "HH:mm:ss";

    /// <summary>
    /// The invariant culture keeps the colon separators whatever the current culture is.
    /// </summary>
    internal static string Format(DateTime timestamp, string message)
        => timestamp.ToString(TimeFormat, CultureInfo.InvariantCulture) + " " + message;
}
