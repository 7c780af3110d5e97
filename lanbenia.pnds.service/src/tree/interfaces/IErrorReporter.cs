using lanbenia.pnds.model.enums;
using System.Collections.Generic;

namespace lanbenia.pnds.service.tree.interfaces;

/// <summary>
/// Collects local errors of the all children and provides the result to the parent.
/// </summary>
public interface IErrorReporter
{
    #region Properties

    /// <summary>
    /// Indicates whether this entry has any children/submodules with errors
    /// </summary>
    public bool HasErrors { get; }
    /// <summary>
    /// Indicates whether this entry has entries itself with errors
    /// </summary>
    public bool HasLocalErrors { get; }
    #endregion
    /// <summary>
    /// Sets an error status.
    /// </summary>
    /// <param name="errorType">The type of the error.</param>
    public void SetError(PnDErrorType errorType);

    /// <summary>
    /// Sets multiple Errors
    /// </summary>
    /// <param name="errorTypes">The types of the errors.</param>
    public void SetErrors(IEnumerable<PnDErrorType> errorTypes);

    /// <summary>
    /// Clears an error.
    /// </summary>
    /// <param name="errorType">The type of the error.</param>
    public void ClearError(PnDErrorType errorType);

    /// <summary>
    /// Clears multiple errors.
    /// </summary>
    /// <param name="errorTypes">The types of the errors.</param>
    public void ClearErrors(IEnumerable<PnDErrorType> errorTypes);

    /// <summary>
    /// Clears all errors. Usally used before executing connecting to a system to reset the state.
    /// </summary>
    public void ClearAllErrors();
    /// <summary>
    /// The entry's own errors; read-only, so change them only through SetError and ClearError.
    /// </summary>
    public IReadOnlyList<PnDErrorType> GetErrors();
    /// <summary>
    /// Collects all errors of the whole tree consisting of all children with its own errors.
    /// </summary>
    /// <returns>The list with all errors.</returns>
    public List<PnDErrorType> CollectTreeErrors();

    /// <summary>
    /// Whether this entry itself has the given error; errors in children are not counted.
    /// </summary>
    public bool HasLocalError(PnDErrorType errorType);
}
