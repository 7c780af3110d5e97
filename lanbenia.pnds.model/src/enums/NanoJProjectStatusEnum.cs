namespace lanbenia.pnds.model.enums;

/// <summary>
/// State of a NanoJ project as stored in a project file; no member is named by the code yet, so
/// only the stored number is kept.
/// </summary>
public enum NanoJProjectStatusEnum
{
}
