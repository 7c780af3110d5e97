namespace lanbenia.pnds.service.autosetup;

/// <summary>
/// What was actually seen on the way. Unlike the <see cref="model.enums.AutosetupResult"/>
/// these are observations, not classifications.
/// </summary>
public sealed record AutosetupObservations(
    bool? Completed)
{
    /// <summary>
    /// Null Completed means it was not observed, and the log prints it as unknown rather than no.
    /// </summary>
    public static AutosetupObservations Empty { get; } = new AutosetupObservations(Completed: null);
}
