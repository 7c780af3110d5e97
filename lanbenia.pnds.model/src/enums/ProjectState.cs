namespace lanbenia.pnds.model.enums;

/// <summary>
/// The project's state, taken from its systems' states.
/// </summary>
public enum ProjectState
{
    NoActivity,
    Activity,
    Error,
}
