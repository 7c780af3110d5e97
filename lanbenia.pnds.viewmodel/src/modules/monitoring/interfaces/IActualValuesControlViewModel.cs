namespace lanbenia.pnds.viewmodel.modules.monitoring.interfaces;

/// <summary>
/// Marks the view models of the controls shown in an actual values group.
/// </summary>
public interface IActualValuesControlViewModel
{
}
