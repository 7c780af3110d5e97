namespace lanbenia.pnds.viewmodel.application.visibility;

/// <summary>
/// The mode the editability strategies are asked about; the editability context always runs
/// offline.
/// </summary>
public enum ApplicationMode
{
    Offline,
}
