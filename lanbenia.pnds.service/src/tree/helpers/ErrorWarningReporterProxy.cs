/*
 * Wraps another error and warning reporter and forwards every query, set and clear call to it
 * unchanged, so a holder of the proxy reads and changes the wrapped reporter's state. The proxy
 * keeps no error or warning state of its own. The constructor subscribes to the target's
 * PropertyChanged and re-raises each notification from the proxy's own event, so listeners
 * attached to the proxy hear every change the target announces.
 */
using System.Collections.Generic;
using System.ComponentModel;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.service.tree.interfaces;

namespace lanbenia.pnds.service.tree.helpers;

[Serializable]
public class ErrorWarningReporterProxy : IErrorWarningReporter
{
    /// <summary>
    /// Every member reads or writes through this reporter, so a null target fails at construction
    /// when the event subscription runs.
    /// </summary>
    private readonly IErrorWarningReporter target;

    public ErrorWarningReporterProxy(IErrorWarningReporter target)
    {
        this.target = target;
        target.PropertyChanged += TargetPropertyChanged;
    }

    private void TargetPropertyChanged(object sender, PropertyChangedEventArgs e)
    {
        // The target's sender is passed on as it is, so handlers receive the wrapped reporter, not
        // this proxy, as sender.
        PropertyChanged?.Invoke(sender, e);
    }

    public bool HasLocalErrors => target.HasLocalErrors;

    public bool HasLocalWarnings => target.HasLocalWarnings;

    /// <summary>
    /// HasErrors and HasWarnings come straight from the target, including any tree-wide rules it
    /// applies beyond the local flags.
    /// </summary>
    public bool HasErrors => target.HasErrors;

    public bool HasWarnings => target.HasWarnings;

    public event PropertyChangedEventHandler PropertyChanged;

    public void ClearAllErrors()
    {
        target.ClearAllErrors();
    }

    public void ClearAllWarnings()
    {
        target.ClearAllWarnings();
    }

    public void ClearError(PnDErrorType errorType)
    {
        target.ClearError(errorType);
    }

    public void ClearErrors(IEnumerable<PnDErrorType> errorTypes)
    {
        target.ClearErrors(errorTypes);
    }

    public void ClearWarning(PnDWarningType warningType)
    {
        target.ClearWarning(warningType);
    }

    public void ClearWarnings(IEnumerable<PnDWarningType> warningTypes)
    {
        target.ClearWarnings(warningTypes);
    }

    public IReadOnlyList<PnDErrorType> GetErrors()
    {
        return target.GetErrors();
    }

    public IReadOnlyList<PnDWarningType> GetWarnings()
    {
        return target.GetWarnings();
    }

    public bool HasLocalError(PnDErrorType errorType)
    {
        return target.HasLocalError(errorType);
    }

    public bool HasLocalWarning(PnDWarningType warningType)
    {
        return target.HasLocalWarning(warningType);
    }

    public void SetError(PnDErrorType errorType)
    {
        target.SetError(errorType);
    }

    public void SetErrors(IEnumerable<PnDErrorType> errorTypes)
    {
        target.SetErrors(errorTypes);
    }

    public void SetWarning(PnDWarningType warningType)
    {
        target.SetWarning(warningType);
    }

    public void SetWarnings(IEnumerable<PnDWarningType> warningTypes)
    {
        target.SetWarnings(warningTypes);
    }

    /// <summary>
    /// The list is whatever the target returns for its tree; the proxy adds no filtering or
    /// merging.
    /// </summary>
    public List<PnDErrorType> CollectTreeErrors()
    {
        return target.CollectTreeErrors();
    }

    public List<PnDWarningType> CollectTreeWarnings()
    {
        return target.CollectTreeWarnings();
    }
}
