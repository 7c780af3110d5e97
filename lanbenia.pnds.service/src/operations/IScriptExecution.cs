using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.tree;
using lanbenia.techbase.delegates;
using System;
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;

namespace lanbenia.pnds.service.operations;

/// <summary>
/// Terminal outcome of the most recent <see cref="IScriptExecution.Execute"/>
/// pass on this instance.
/// </summary>
public enum ScriptExecutionOutcome
{
    /// <summary>Every runnable element was dispatched without an error.</summary>
    Completed,

    /// <summary>An element raised a non-cancellation exception; the diagnostic lives on <see cref="IScriptExecution.LastFailureMessage"/>.</summary>
    Failed,

    /// <summary>The dispatch loop observed a cooperative cancel-token request and unwound cleanly. Distinct from <see cref="Failed"/>: an interrupt is a deliberate user-initiated stop, NOT an error condition.</summary>
    Interrupted,
}

/// <summary>
/// Runs a single ordered list of scripting elements against a device.
/// </summary>
public interface IScriptExecution
{
    /// <summary>
    /// Dispatches <paramref name="scriptingElements"/> in order and returns the
    /// accumulated result dictionary (initially empty when <paramref name="result"/>
    /// is null). A caller-supplied token lets the dispatch yield between OD
    /// operations; callers that never cancel can omit it.
    /// </summary>
    Task<Dictionary<string, double>> Execute(PnDSystem system, List<ScriptingElementBase> scriptingElements,
        Dictionary<string, double> result = null,
        CancellationToken cancellationToken = default);

    /// <summary>
    /// Request a cooperative stop of the in-flight <see cref="Execute"/>.
    /// The dispatch loop observes the stop at the next token check, so any
    /// operation already running finishes first. Safe to call when nothing
    /// is executing — the request then applies to the next pass.
    /// </summary>
    void Interrupt();

    /// <summary>
    /// Terminal outcome of the most recent <see cref="Execute"/> pass.
    /// Reset to <see cref="ScriptExecutionOutcome.Completed"/> at the start
    /// of every pass.
    /// </summary>
    ScriptExecutionOutcome LastOutcome { get; }

    /// <summary>
    /// Human-readable diagnostic for the most recent <see cref="ScriptExecutionOutcome.Failed"/>
    /// pass. Null when the last pass did not fail.
    /// </summary>
    string LastFailureMessage { get; }

    /// <summary>
    /// Event which is raised whenever there is a log message that should be
    /// displayed in log the view or UI.
    /// </summary>
    event MessageHandler Log;

    /// <summary>
    /// Event indicating that an element of a scripting module is being executed.
    /// </summary>
    event Action<ScriptingElementBase> ElementExecuting;

    /// <summary>
    /// Event indicating that a switch case of a scripting module is being executed.
    /// </summary>
    event Action<ScriptingSwitch, ScriptingSwitchCase> SwitchCaseExecuting;

    /// <summary>
    /// Event indicating that an element of a scripting module has finished executing.
    /// </summary>
    event Action<ScriptingElementBase, bool> ElementExecuted;
}
