namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition
{
    /// <summary>
    /// One row in the "Scope" combo. <see cref="Value"/> is the value we store on
    /// <c>ExitScopedVariable</c> (<c>"0"</c>-<c>"9"</c>, or empty string for the "Automatic" row);
    /// <see cref="DisplayText"/> is the human-readable label shown in the drop-down.
    /// </summary>
    /// <param name="Value">Stored token, <c>"0"</c>-<c>"9"</c>, or empty for "Automatic".</param>
    /// <param name="DisplayText">Localized label shown in the drop-down.</param>
    public sealed record ExitScopeOption(string Value, string DisplayText);
}
