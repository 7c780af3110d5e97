namespace lanbenia.pnds.viewmodel.application.shared;

/// <summary>
/// What the parameters wizard adds: an object dictionary entry alone (one page), or a parameter
/// with its control for a group of the kind named (two pages).
/// </summary>
public enum SimpleParametersTypeEnumerator
{
    None,
    Normal,
    ActualValue,
    ActualValueParameter,
    NetworkElement,
    ObjectDictionary,
    OdEntry,
}
