namespace lanbenia.pnds.viewmodel.services.wizard;

/// <summary>
/// The pages of the parameters wizard, numbered as its ActivePage counts them.
/// </summary>
public enum ParameterActivePage
{
    List = 1
}
