/*
 * Runs a list of scripting elements against a PnDSystem and keeps the script's variables in one
 * name-to-double dictionary that every command reads and writes. Execute resets the per-run flags,
 * links a cancellation source to the caller's token, and passes the elements to
 * ExecuteElementsAsync. That method walks them in OrderNo order, recurses into groups and switch
 * cases, and sends each command to a per-type handler that reads or writes object dictionary
 * entries through IOdCommandExecutor. Each handler logs its steps and returns a success flag; a
 * false flag records the first failure message and stops the current element list. Shared volatile
 * flags carry interrupt, failure, script exit and case exit across recursion levels, and Interrupt
 * may be called from another thread to cancel pending delays and waits.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.service.Properties;
using lanbenia.pnds.service.tree;
using lanbenia.techbase.delegates;
using lanbenia.techbase.general;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.service.operations;

public class ScriptExecution : IScriptExecution
{
    /// <summary>
    /// Upper bound on formula text length, checked before any regex substitution runs over the
    /// formula.
    /// </summary>
    public const int MaxFormulaLength = 1024;
    /// <summary>
    /// WaitFor takes three to six arguments: OD address, comparer, target value, then optional
    /// timeout, bit target and timeout flag variable, read by index.
    /// </summary>
    public const int WaitForMaxArgumentCount = 6;
    /// <summary>
    /// Argument position of the optional timeout flag variable name, the last of the WaitFor
    /// arguments.
    /// </summary>
    public const int WaitForTimeoutFlagIndex = 5;
    /// <summary>
    /// Shared by all instances: at most four DataTable.Compute calls hold a slot at once, and both
    /// waiting for a slot and waiting for the result are bounded by two seconds.
    /// </summary>
    private const int MaxConcurrentFormulaComputations = 4;
    private static readonly TimeSpan s_formulaComputeTimeout = TimeSpan.FromSeconds(2);
    private static readonly SemaphoreSlim s_formulaComputeSemaphore = new(MaxConcurrentFormulaComputations, MaxConcurrentFormulaComputations);

    /// <summary>
    /// Operator strings that IsConditionPassed tests for; any other comparer text makes a
    /// comparison fail.
    /// </summary>
    public static readonly IReadOnlyList<string> CompareItems =
    [
        "==",
        "<>",
        "<",
        "<=",
        ">",
        ">="
    ];

    /// <summary>
    /// Order matters: ExecuteExit treats index 0 ("script") as the default scope and index 1
    /// ("case") as the case scope.
    /// </summary>
    public static readonly IReadOnlyList<string> ExitScopes =
    [
        "script",
        "case"
    ];
    
    private readonly IOdCommandExecutor _odCommandExecutor;
    /// <summary>
    /// Invariant culture, so script numbers parse and print with '.' as decimal separator whatever
    /// the machine locale.
    /// </summary>
    private readonly CultureInfo _cultureInfo;
    /// <summary>
    /// A timeout flag name must start with a letter or underscore and continue with letters, digits
    /// or underscores, e.g. "timedOut_1"; matching is bounded to 100 ms.
    /// </summary>
    private static readonly Regex s_timeoutFlagVariableRegex = new("^[a-zA-Z_][a-zA-Z0-9_]*$", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));
    /// <summary>
    /// Volatile because Interrupt may set it from another thread while the run awaits.
    /// </summary>
    private volatile bool _isInterrupted;
    private volatile bool _commandFailed;
    /// <summary>
    /// Ensures a user interrupt produces the "stopped by user" line once per run, however many
    /// levels report the stop.
    /// </summary>
    private bool _isStopByUserLogged;
    private volatile bool _isExited;
    /// <summary>
    /// Set by a case-scoped exit so the rest of the case body and its nested lists stop;
    /// ExecuteSwitchCaseAsync clears it after the case body.
    /// </summary>
    private volatile bool _isCaseExitPending;
    private volatile bool _isExecuting;
    /// <summary>
    /// Exists only while Execute runs; it is null before and after, so Interrupt outside a run only
    /// sets the flag, which the next Execute resets.
    /// </summary>
    private CancellationTokenSource _interruptCts;
    /// <summary>
    /// First hard failure message of the run; RecordFailure sets it once and SetLastOutcome
    /// publishes it.
    /// </summary>
    private string _failureMessage;

    public ScriptExecution(IOdCommandExecutor executor)
    {
        _odCommandExecutor = executor;
        _cultureInfo = CultureInfo.InvariantCulture;
    }

    /// <summary>
    /// Outcome of the most recently completed <see cref="Execute"/> run.
    /// </summary>
    public ScriptExecutionOutcome LastOutcome { get; private set; }

    /// <summary>
    /// Message of the first hard failure (failed command, switch error, invalid ScriptingFormat).
    /// Only set for <see cref="ScriptExecutionOutcome.Failed"/>; null on success and interrupt.
    /// </summary>
    public string LastFailureMessage { get; private set; }

    public event MessageHandler Log;

    public event Action<ScriptingElementBase> ElementExecuting;

    public event Action<ScriptingSwitch, ScriptingSwitchCase> SwitchCaseExecuting;

    public event Action<ScriptingElementBase, bool> ElementExecuted;

    private void OnLog(string message)
    {
        // Each log line is stamped with local wall-clock time at the moment it is emitted.
        Log?.Invoke(DateTime.Now, message);
    }

    /// <summary>
    /// Must be called before the variable is written, otherwise every assignment would be described
    /// as a reassignment.
    /// </summary>
    private static string DescribeVariableAction(Dictionary<string, double> result, string variableName)
    {
        return result.ContainsKey(variableName)
            ? Resources.ScriptExecution_VariableAction_Reassigning
            : Resources.ScriptExecution_VariableAction_Defining;
    }

    public async Task<Dictionary<string, double>> Execute(PnDSystem system, List<ScriptingElementBase> scriptingElements,
        Dictionary<string, double> result = null, CancellationToken cancellationToken = default)
    {
        // A second Execute on the same instance while one is running throws instead of sharing the
        // run flags.
        if (_isExecuting)
        {
            throw new InvalidOperationException(Resources.ScriptExecution_Execute_AlreadyRunning);
        }

        // Every run starts from clean flags; LastOutcome is preset to Completed and only changed
        // by SetLastOutcome.
        _isExecuting = true;
        _isInterrupted = false;
        _commandFailed = false;
        _isStopByUserLogged = false;
        _isExited = false;
        _isCaseExitPending = false;
        _failureMessage = null;
        LastOutcome = ScriptExecutionOutcome.Completed;
        LastFailureMessage = null;
        // Linking means either the caller's token or Interrupt cancels the delays and waits that
        // use _interruptCts.Token.
        _interruptCts = CancellationTokenSource.CreateLinkedTokenSource(cancellationToken);

        // A passed dictionary is filled in place and returned, so variables from a previous run or
        // the caller are visible to this script.
        result ??= [];

        try
        {
            // The outermost list runs as top level at depth 1; groups keep that level, switch case
            // bodies do not.
            await ExecuteElementsAsync(system, scriptingElements, result, true, 1);
            SetLastOutcome();
            return result;
        }
        finally
        {
            // Runs even if an element throws, so the instance can be executed again and the
            // disposed source is never reused.
            _isExecuting = false;
            _interruptCts.Dispose();
            _interruptCts = null;
        }
    }

    /// <summary>
    /// An interrupt, or a cancelled caller token, outranks a failure; when neither applies, the
    /// preset Completed stays.
    /// </summary>
    private void SetLastOutcome()
    {
        if (_isInterrupted || _interruptCts.IsCancellationRequested)
        {
            LastOutcome = ScriptExecutionOutcome.Interrupted;
        }
        else if (_commandFailed || _failureMessage != null)
        {
            LastOutcome = ScriptExecutionOutcome.Failed;
            LastFailureMessage = _failureMessage;
        }
    }

    /// <summary>
    /// Records the first hard failure message. An interrupt always wins over a failure.
    /// </summary>
    private void RecordFailure(string message)
    {
        // Keeps the earliest failure: later failures in enclosing levels and any failure after an
        // interrupt do not overwrite it.
        if (!_isInterrupted && _failureMessage == null)
        {
            _failureMessage = message;
        }
    }

    /// <summary>
    /// Emits the actual cause once. A user interrupt produces the usual single "stopped by user"
    /// line even when the interrupt is observed inside an in-flight command; event order in the log
    /// is preserved (all events are logged inline on the executing thread, so there is no
    /// producer/consumer race to reorder them).
    /// </summary>
    private void LogStopReason(string errorMessage)
    {
        // Without an interrupt the concrete error is logged; with one, the error text is replaced
        // by a single "stopped by user" line.
        if (!_isInterrupted)
        {
            OnLog(errorMessage);
        }
        else if (!_isStopByUserLogged)
        {
            _isStopByUserLogged = true;
            OnLog(Resources.ScriptExecution_Execute_StoppedByUser);
        }
    }

    /// <summary>
    /// Returns the same dictionary it was given; true stop conditions are signalled through the
    /// shared flags and the break statements.
    /// </summary>
    private async Task<Dictionary<string, double>> ExecuteElementsAsync(PnDSystem system, List<ScriptingElementBase> scriptingElements,
        Dictionary<string, double> result, bool isTopLevel, int depth)
    {
        // Depth starts at 1 and grows by one per group or switch case, so nesting that reaches
        // level 101 fails the run without executing that list.
        if (depth > 100)
        {
            _commandFailed = true;
            var message = string.Format(Resources.ScriptExecution_Execute_MaxNestingDepthExceeded, 100);
            RecordFailure(message);
            OnLog(message);
            return result;
        }

        // OrderBy is a stable sort, so elements with equal OrderNo keep their list order.
        var orderedElements = scriptingElements.OrderBy(c => c.OrderNo);

        foreach (var elementBase in orderedElements)
        {
            // Checked before each element, so an interrupt, a script exit or a pending case exit
            // takes effect between elements, never in the middle of one.
            if (ShouldStopBeforeElement(isTopLevel))
            {
                break;
            }

            // A group shares the caller's variables and top-level status, so a group in the script
            // body behaves like inline elements; groups raise no ElementExecuting event.
            if (elementBase is ScriptingGroup group)
            {
                await ExecuteElementsAsync(system, group.Elements, result, isTopLevel, depth + 1);

                // Failure or interrupt inside the group ends this list too; exit flags are picked
                // up by the next ShouldStopBeforeElement call.
                if (_commandFailed)
                {
                    break;
                }

                if (_isInterrupted)
                {
                    break;
                }

                continue;
            }

            // Listeners see the element before it runs and get ElementExecuted with its success
            // after it ran.
            ElementExecuting?.Invoke(elementBase);

            // True means failure or an exit that ends this list.
            if (await ExecuteSingleElementAsync(system, elementBase, result, isTopLevel, depth))
            {
                break;
            }
        }

        return result;
    }

    private bool ShouldStopBeforeElement(bool isTopLevel)
    {
        if (_isInterrupted)
        {
            // Logged by whichever level first sees the interrupt before its next element.
            OnLog(Resources.ScriptExecution_Execute_Interrupted);
            return true;
        }

        // A script-scoped exit stops every level, including the top one.
        if (_isExited)
        {
            return true;
        }

        if (_isCaseExitPending)
        {
            // A case-scoped exit at non-top level skips the rest; at top level it just consumes the flag.
            if (isTopLevel)
            {
                _isCaseExitPending = false;
            }
            else
            {
                return true;
            }
        }

        return false;
    }

    /// <summary>
    /// Only commands and switches do work here; any other element type is skipped and the list
    /// continues.
    /// </summary>
    private async Task<bool> ExecuteSingleElementAsync(PnDSystem system, ScriptingElementBase elementBase,
        Dictionary<string, double> result, bool isTopLevel, int depth)
    {
        if (elementBase is ScriptingCommand scriptingCommand)
        {
            return await ExecuteScriptingCommandAsync(system, scriptingCommand, result, isTopLevel);
        }

        if (elementBase is ScriptingSwitch scriptingSwitch)
        {
            // A successful switch returns false here so the enclosing list continues; the event
            // fires only after the chosen case body finished.
            var state = await ExecuteSwitchCaseAsync(system, scriptingSwitch, result, depth);
            ElementExecuted?.Invoke(elementBase, state);
            if (!state)
            {
                var message = string.Format(Resources.ScriptExecution_Execute_SwitchError, scriptingSwitch.Representation);
                // An interrupt is not counted as a failure, so SetLastOutcome reports Interrupted
                // rather than Failed.
                if (!_isInterrupted)
                {
                    _commandFailed = true;
                }
                RecordFailure(message);
                LogStopReason(message);
                return true;
            }
        }

        return false;
    }

    private async Task<bool> ExecuteScriptingCommandAsync(PnDSystem system, ScriptingCommand scriptingCommand,
        Dictionary<string, double> result, bool isTopLevel)
    {
        // Copies the arguments so the handlers index a list and do not touch the command's own
        // collection.
        var arguments = scriptingCommand.Arguments.ToList();
        var state = false;
        var stopCurrentLevel = false;
        string lastLogMessage = null;
        // Subscribed for the duration of one command, this handler keeps the last line the command
        // logged, e.g. a "timeout reached" line, to serve as a more specific failure message.
        MessageHandler captureLogMessage = (_, message) => lastLogMessage = message;

        Log += captureLogMessage;

        try
        {
            switch (scriptingCommand.CommandType)
            {
                case ScriptingCommandType.WaitFor:
                    state = await ExecuteWaitForAsync(system, arguments, result, scriptingCommand.Format);
                    break;
                case ScriptingCommandType.Sleep:
                    state = await ExecuteSleepAsync(arguments, result);
                    break;
                case ScriptingCommandType.WriteOd:
                    state = await ExecuteWriteOdAsync(system, arguments, result, scriptingCommand.Format);
                    break;
                case ScriptingCommandType.CalculateFormula:
                    state = await ExecuteCalculateFormulaAsync(arguments, result);
                    break;
                case ScriptingCommandType.ReadOd:
                    state = await ExecuteReadOdAsync(system, arguments, result, scriptingCommand.Format);
                    break;
                case ScriptingCommandType.Exit:
                    // Exit parses its scope first; only a valid scope changes run state.
                    state = ExecuteExit(arguments, out var parsedScope);
                    stopCurrentLevel = ApplyExitOutcome(state, parsedScope, isTopLevel);
                    break;
                // An unknown command type leaves state false and is therefore handled as a failed
                // command.
                default:
                    break;
            }
        }
        finally
        {
            // Removed in finally so one capture handler per command never accumulates on the
            // event.
            Log -= captureLogMessage;
        }

        ElementExecuted?.Invoke(scriptingCommand, state);

        if (!state)
        {
            var message = string.Format(Resources.ScriptExecution_Execute_CommandError, scriptingCommand.Representation);
            if (!_isInterrupted)
            {
                _commandFailed = true;
            }
            // Prefers the handler's own last log line over the generic "command error" text as the
            // recorded failure.
            RecordFailure(lastLogMessage ?? message);
            LogStopReason(message);
            return true;
        }

        return stopCurrentLevel;
    }

    /// <summary>
    /// Applies a successfully executed <see cref="ScriptingCommandType.Exit"/> to the run state.
    /// Returns true when the current element list must stop right now; a case-scoped exit at
    /// the top level instead arms <see cref="_isCaseExitPending"/> for the next check.
    /// </summary>
    private bool ApplyExitOutcome(bool state, bool exitScript, bool isTopLevel)
    {
        // An illegal scope leaves the run state untouched; the caller already treats state false
        // as a failure.
        if (!state)
        {
            return false;
        }

        // Sets the run-wide flag, so every enclosing level stops at its next
        // ShouldStopBeforeElement check.
        if (exitScript)
        {
            _isExited = true;
            return true;
        }

        // Inside a case body the pending flag stops this list and every nested list up to the
        // switch, which then clears it.
        if (!isTopLevel)
        {
            // A case body calling `exit case`: cut its rest; the enclosing switch finishes normally.
            _isCaseExitPending = true;
            return true;
        }

        // A case-scoped exit at top level changes nothing and the script continues.
        return false;
    }

    /// <summary>
    /// Parses the scope argument of an <c>exit</c> command ("script" or "case", case-insensitive,
    /// empty defaults to "script").
    /// </summary>
    private bool ExecuteExit(List<string> arguments, out bool exitScript)
    {
        // Examples: no argument or blank gives "script"; " Case " is trimmed and matches
        // case-insensitively, giving case scope; "loop" is logged as illegal and returns false.
        exitScript = true; // default: "script"

        var scopeArg = arguments.ElementAtOrDefault(0);
        scopeArg = string.IsNullOrWhiteSpace(scopeArg) ? ExitScopes[0] : scopeArg.Trim();

        if (string.Equals(scopeArg, ExitScopes[1], StringComparison.OrdinalIgnoreCase))
        {
            exitScript = false;
        }
        else if (!string.Equals(scopeArg, ExitScopes[0], StringComparison.OrdinalIgnoreCase))
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteExit_IllegalScope,
                ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.Exit)));
            return false;
        }

        OnLog(string.Format(Resources.ScriptExecution_ExecuteExit_ExecuteCommand,
            ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.Exit)));
        return true;
    }

    private async Task<bool> ExecuteSleepAsync(List<string> arguments, Dictionary<string, double> result)
    {
        try
        {
            if (arguments.Count >= 1)
            {
                var sleepMsArg = arguments[0];
                OnLog(string.Format(Resources.ScriptExecution_ExecuteSleep_ExecuteCommand,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.Sleep)));
                // The argument may name a variable; its value is printed with the invariant
                // culture and reparsed, e.g. variable 500 becomes "500" and 500 ms, while 2.5
                // becomes "2.5" and fails integer parsing.
                var sleepMsArgValue = result.TryGetValue(sleepMsArg, out var variableValue) ? variableValue.ToString(_cultureInfo) : sleepMsArg;
                var sleepMs = ParseMilliseconds(sleepMsArgValue);
                // Values below 1 ms skip the delay and fall through to return false, so they count
                // as a failed command.
                if (sleepMs >= 1)
                {
                    // Cancelled by Interrupt or the caller's token, which throws
                    // OperationCanceledException and is logged as an interruption.
                    await Task.Delay(sleepMs, _interruptCts.Token);
                    return true;
                }
            }
            else
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteSleep_IllegalArgumentCount,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.Sleep)));
            }
        }
        catch (OperationCanceledException)
        {
            OnLog(Resources.ScriptExecution_Execute_Interrupted);
        }
        catch (Exception ex)
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteSleep_Error,
                ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.Sleep), ex.Message));
        }

        return false;
    }

    /// <summary>
    /// Parses a script numeric literal: hex ("0x..") or decimal.
    /// </summary>
    /// <param name="input">The literal text, e.g. "0xFF" or "12.5".</param>
    /// <returns>The numeric value as double.</returns>
    private double ParseNumericLiteral(string input)
    {
        // Hex text goes through Convert.ToUInt32 with base 16, which accepts the 0x prefix: "0xFF"
        // gives 255, never a negative value; other text uses double.Parse with the invariant
        // culture, e.g. "12.5" gives 12.5.
        return input.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? Convert.ToUInt32(input, 16)
            : double.Parse(input, _cultureInfo);
    }

    /// <summary>
    /// Parses an OD value read by the protocol (display/hex string per its own format), using the
    /// entry's data type so signed values (e.g. 0xFF of an INTEGER8 = -1) resolve correctly.
    /// </summary>
    /// <param name="input">The OD value text, e.g. "0xFF" or "12".</param>
    /// <param name="dataType">The OD entry's data type.</param>
    /// <returns>The numeric value as double.</returns>
    private double ParseNumericLiteral(string input, ObjectEntryDataType dataType)
    {
        // The hex branch lets the helper turn the hex text into decimal text according to the
        // entry's data type, then parses that text with the invariant culture.
        return input.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
            ? double.Parse(
                OdCommandExecutorHelper.ConvertHexadecimalString(input, dataType, false),
                _cultureInfo)
            : double.Parse(input, _cultureInfo);
    }

    /// <summary>
    /// Used in argument-count errors, where the representation of the command could not be built
    /// from a wrong argument list.
    /// </summary>
    private static string DescribeArguments(List<string> arguments)
    {
        return arguments is { Count: > 0 } ? string.Join(", ", arguments) : Resources.ScriptExecution_DescribeArguments_None;
    }

    /// <summary>
    /// Parses the given input to milliseconds.<br />
    /// Hexadecimal inputs must be prefixed with 0x otherwise the input will be interpreted as decimal number.
    /// </summary>
    /// <param name="userInput"></param>
    /// <returns>The parsed timeout in milliseconds.</returns>
    /// <exception cref="ArgumentNullException"></exception>
    public static int ParseMilliseconds(string userInput)
    {
        // Only integers are accepted: "0x3E8" and " 1000 " both give 1000, while "1.5" throws
        // FormatException, which the callers catch and log.
        ArgumentNullException.ThrowIfNull(userInput);

        userInput = userInput.Trim();

        if (userInput.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return Convert.ToInt32(userInput, 16);
        }

        return Convert.ToInt32(userInput, 10);
    }

    private async Task<bool> ExecuteWaitForAsync(PnDSystem system, List<string> arguments, Dictionary<string, double> result,
        ScriptingFormat format)
    {
        var state = false;
        if (arguments is { Count: >= 3 and <= WaitForMaxArgumentCount })
        {
            // The flag name is validated before any OD access, so a bad name fails the command
            // without reading the device.
            var timeoutFlagVariable = arguments.ElementAtOrDefault(WaitForTimeoutFlagIndex)?.Trim();
            if (!string.IsNullOrEmpty(timeoutFlagVariable) && !s_timeoutFlagVariableRegex.IsMatch(timeoutFlagVariable))
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_InvalidTimeoutFlag,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor), timeoutFlagVariable));
                return false;
            }
            var isConfiguredTimeout = false;
            var isConfiguredBitTarget = false;
            string inputTargetTimeout = string.Empty;
            string inputBitTarget = string.Empty;
            try
            {
                // -1 means no deadline; it stays in effect when no timeout argument is given.
                var targetTimeout = -1;
                if (arguments.ElementAtOrDefault(3) is { } timeoutArg && !string.IsNullOrEmpty(timeoutArg))
                {
                    inputTargetTimeout = timeoutArg;
                    if (result.TryGetValue(inputTargetTimeout, out var resultArg1))
                    {
                        // A variable holding milliseconds is truncated, e.g. 2500.7 becomes 2500.
                        targetTimeout = (int)resultArg1; // already in milliseconds
                    }
                    else if (!string.IsNullOrEmpty(inputTargetTimeout))
                    {
                        targetTimeout = ParseMilliseconds(inputTargetTimeout);
                    }

                    // Also set when the parsed timeout is below 1, which the loop then treats as
                    // no deadline.
                    isConfiguredTimeout = true;
                }

                sbyte targetBitNumber = -1;
                uint targetBitMask = 0u;
                var targetIsMask = false;
                var targetBitValue = false;
                // If TryParseBitTarget returns false, the bit target is ignored and the plain
                // value comparison is used instead.
                if (arguments.ElementAtOrDefault(4) is { } bitArg && !string.IsNullOrEmpty(bitArg))
                {
                    inputBitTarget = bitArg;
                    if (TryParseBitTarget(inputBitTarget, result, out targetBitNumber, out targetBitMask, out targetIsMask, out targetBitValue))
                    {
                        isConfiguredBitTarget = true;
                    }
                }

                OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_ExecuteCommand,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor)));

                // split target OD info string into its indices
                var (odIndexStr, odSubindexStr) = SplitOdAddress(arguments[0]);
                // The data type is read once and reused by every poll to interpret hex values with
                // the right sign.
                var odDataType = await _odCommandExecutor.GetDataType(system, odIndexStr, odSubindexStr);

                var isConditionPassed = false;
                // Counts polls, not wall time: each failed poll adds 1000 after its one-second
                // delay, so with a timeout of 2500 the third failed poll (3000 > 2500) ends the
                // wait and the OD read time is not counted.
                var millisecondsPassed = 0u;
                while (!isConditionPassed)
                {
                    isConditionPassed = await DetermineWaitForAsync(system, arguments, result, format, odDataType,
                        isConfiguredBitTarget, targetBitNumber, targetBitMask, targetIsMask, targetBitValue, inputBitTarget);

                    if (isConfiguredTimeout && targetTimeout >= 1 && !isConditionPassed)
                    {
                        millisecondsPassed += 1000;
                        if (millisecondsPassed > targetTimeout)
                        {
                            var waitForRepresentation = ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor);
                            if (string.IsNullOrEmpty(timeoutFlagVariable))
                            {
                                OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_TimeoutReached, waitForRepresentation));
                                return false;
                            }
                            else
                            {
                                // With a flag variable a timeout is not a failure: the flag is set
                                // to 1 and the script continues.
                                result[timeoutFlagVariable] = 1; // Timeout
                                OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_TimeoutContinue, waitForRepresentation, timeoutFlagVariable));
                                return true;
                            }
                        }
                    }
                }

                if(!string.IsNullOrEmpty(timeoutFlagVariable))
                {
                    // Flag 0 marks that the condition was met before the deadline.
                    result[timeoutFlagVariable] = 0; // Success
                }

                state = true;
            }
            catch (OperationCanceledException)
            {
                OnLog(Resources.ScriptExecution_DetermineWaitFor_Interrupted);
                state = false;
            }
            catch (Exception ex)
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_Error,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor), ex.Message));
                state = false;
            }
        }
        else
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteWaitFor_IllegalArgumentCount,
                DescribeArguments(arguments)));
        }

        return state;
    }

    /// <summary>
    /// Performs one poll: reads the entry, evaluates the condition and, on a miss, waits one second
    /// before returning false.
    /// </summary>
    private async Task<bool> DetermineWaitForAsync(PnDSystem system,
        List<string> arguments,
        Dictionary<string, double> result,
        ScriptingFormat format,
        ObjectEntryDataType odDataType,
        bool isConfiguredBitTarget,
        sbyte targetBitNumber,
        uint targetBitMask,
        bool targetIsMask,
        bool targetBitValue,
        string inputBitTarget)
    {
        string odIndexOrig = arguments[0];
        string comparer = arguments[1];
        string inputTargetValue = arguments[2];

        // split target OD info string into its indices
        var (odIndexStr, odSubindexStr) = SplitOdAddress(odIndexOrig);

        // query OD value
        var inputActualValue = await _odCommandExecutor.ReadOd(system, odIndexStr, odSubindexStr, format);
        // The value is read fresh on every poll and interpreted with the entry's data type.
        var actualValue = ParseNumericLiteral(inputActualValue, odDataType);

        // determine target value
        var isTargetValueConfigured = !string.IsNullOrEmpty(inputTargetValue);
        // No target value means the comparison is skipped and the poll passes at once, unless a
        // bit target is set.
        var targetValue = isTargetValueConfigured ? ResolveVariableOrLiteral(inputTargetValue, result, odDataType) : 0;

        bool isConditionPassed;
        if (isConfiguredBitTarget)
        {
            // A bit number outside 0..31, including the -1 left by an empty bit token, throws;
            // ExecuteWaitForAsync catches it and logs an error.
            if (!targetIsMask && (targetBitNumber < 0 || targetBitNumber > 31))
            {
                throw new InvalidOperationException(string.Format(Resources.ScriptExecution_DetermineWaitFor_InvalidBitTarget, inputBitTarget));
            }

            // Going through long before uint wraps negative values, e.g. -1 becomes 0xFFFFFFFF, so
            // all bits read as set.
            var actualNumber = (long)actualValue;
            if (targetIsMask)
            {
                // Example: mask 0x0C with value true and reading 0x0D gives 0x0C, equal to the
                // mask, so it passes; with value false both masked bits must be clear.
                var actualMasked = ((uint)actualNumber) & targetBitMask;
                isConditionPassed = targetBitValue
                    ? actualMasked == targetBitMask
                    : actualMasked == 0u;
            }
            else
            {
                var actualBitSet = BinaryConvertor.GetBit((uint)actualNumber, (byte)targetBitNumber);
                isConditionPassed = targetBitValue ? actualBitSet : !actualBitSet;
            }
        }
        else if (!isTargetValueConfigured)
        {
            isConditionPassed = true;
        }
        else
        {
            isConditionPassed = IsConditionPassed(actualValue, targetValue, comparer);
        }

        // Reports true on interrupt so the polling loop ends; the interrupt flag then stops the
        // run and SetLastOutcome reports Interrupted.
        if (_isInterrupted)
        {
            OnLog(Resources.ScriptExecution_DetermineWaitFor_Interrupted);
            return true;
        }
        else
        {
            if (!isConditionPassed)
            {
                OnLog(string.Format(Resources.ScriptExecution_DetermineWaitFor_NotPassed,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor)));
                // Uses the interrupt token so Interrupt cuts the wait short with
                // OperationCanceledException.
                await Task.Delay(1000, _interruptCts.Token); // wait 1 second before next check
            }
            else
            {
                OnLog(string.Format(Resources.ScriptExecution_DetermineWaitFor_Passed,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WaitFor)));
            }

            return isConditionPassed;
        }
    }

    private async Task<bool> ExecuteWriteOdAsync(PnDSystem system, List<string> arguments, Dictionary<string, double> result,
        ScriptingFormat format)
    {
        var state = false;
        // Arguments are the OD address, the value to write, and an optional bit target.
        if (arguments is { Count: >= 2 and <= 3 })
        {
            var isBitManipulation = false;
            sbyte targetBitNumber = -1;
            uint targetBitMask = 0u;
            var targetIsMask = false;
            var targetBitValue = false;

            var inputOdAddress = arguments[0];
            var writeValueArg = arguments[1];
            var inputBitTarget = string.Empty;

            try
            {
                // split target OD info string into its indices
                var (odIndexStr, odSubindexStr) = SplitOdAddress(inputOdAddress);

                // A bit target that TryParseBitTarget rejects is ignored and the value is written
                // as a whole.
                if (arguments.ElementAtOrDefault(2) is { } bitArg && !string.IsNullOrEmpty(bitArg))
                {
                    inputBitTarget = bitArg;
                    if (TryParseBitTarget(inputBitTarget, result, out targetBitNumber, out targetBitMask, out targetIsMask, out targetBitValue))
                    {
                        isBitManipulation = true;
                    }
                }

                if (isBitManipulation && !targetIsMask && (targetBitNumber < 0 || targetBitNumber > 31))
                {
                    throw new InvalidOperationException(string.Format(Resources.ScriptExecution_ExecuteWriteOd_InvalidBitTarget, inputBitTarget));
                }

                string valueToWrite;
                if (isBitManipulation)
                {
                    // With a bit target and no value this becomes a read-modify-write of the
                    // entry's current value.
                    if (string.IsNullOrEmpty(writeValueArg))
                    {
                        // read current value
                        writeValueArg = await _odCommandExecutor.ReadOd(system, odIndexStr, odSubindexStr, format);
                    }

                    // Parsed without a data type, so a hex value read from the device is taken as
                    // unsigned. Example: read "0x0F", mask 0xF0 set, gives 0xFF and writes "255".
                    var writeValue = ResolveVariableOrLiteral(writeValueArg, result);
                    writeValue = targetIsMask
                        ? ChangeIntegerByMask(writeValue, targetBitMask, targetBitValue)
                        : ChangeIntegerBit(writeValue, targetBitNumber, targetBitValue);
                    valueToWrite = writeValue.ToString(_cultureInfo);
                }
                else if(string.IsNullOrEmpty(writeValueArg))
                {
                    // read current value
                    valueToWrite = await _odCommandExecutor.ReadOd(system, odIndexStr, odSubindexStr, format);
                }
                else
                {
                    // A variable name is replaced by its value in invariant form; any other text,
                    // including hex literals, is handed to WriteOd unchanged.
                    valueToWrite = result.TryGetValue(writeValueArg, out var variableValue)
                        ? variableValue.ToString(_cultureInfo)
                        : writeValueArg;
                }

                OnLog(string.Format(Resources.ScriptExecution_ExecuteWriteOd_ExecuteCommand,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WriteOd)));
                var resultStr = await _odCommandExecutor.WriteOd(system, odIndexStr, odSubindexStr, valueToWrite, format);
                // A non-empty reply from WriteOd is logged as the converted value.
                if (!String.IsNullOrEmpty(resultStr))
                {
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteWriteOd_ValueCast, resultStr));
                }

                OnLog(string.Format(Resources.ScriptExecution_ExecuteWriteOd_WriteResult, inputOdAddress, valueToWrite,
                    format.GetDescription()));

                state = true;
            }
            catch (Exception ex)
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteWriteOd_Error,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.WriteOd), ex.Message));
                state = false;
            }
        }
        else
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteWriteOd_IllegalArgumentCount,
                DescribeArguments(arguments)));
        }

        return state;
    }

    private static double ChangeIntegerBit(double originalInteger, sbyte bitNumber, bool isBitSet)
    {
        // In the default unchecked context the result is cast back to int, so setting bit 31 gives
        // a negative number.
        var originalIntegerUnsigned = (uint)((long)originalInteger); // negative script constants are wrapped to 32-bit unsigned
        return (int)(isBitSet
            ? BinaryConvertor.SetBit(originalIntegerUnsigned, bitNumber)
            : BinaryConvertor.ClearBit(originalIntegerUnsigned, bitNumber));
    }

    private static double ChangeIntegerByMask(double originalInteger, uint mask, bool setBits)
    {
        var originalIntegerUnsigned = (uint)((long)originalInteger); // negative script constants are wrapped to 32-bit unsigned
        // Example: original -1 (0xFFFFFFFF), mask 0x80000000, clear gives 0x7FFFFFFF, returned as
        // 2147483647.
        return (int)(setBits ? originalIntegerUnsigned | mask : originalIntegerUnsigned & ~mask);
    }

    private static bool TryParseBitTarget(string input, Dictionary<string, double> result, out sbyte bitNumber, out uint bitMask, out bool isMask, out bool bitValue)
    {
        bitNumber = -1;
        bitMask = 0u;
        isMask = false;

        // Returns false only when BitTargetFormat cannot split the input into a token and a bit
        // value.
        if (!BitTargetFormat.TrySplit(input, out var token, out bitValue))
        {
            return false;
        }

        if (BitTargetFormat.IsMaskToken(token))
        {
            isMask = true;
            // Mask tokens are read as hex, e.g. "0x0C" gives 12.
            bitMask = Convert.ToUInt32(token, 16);
            return true;
        }

        // A variable name gives its value as the bit number; otherwise the token is decimal, and
        // out-of-range text such as "200" throws OverflowException to the caller's handler.
        if (result.TryGetValue(token, out var value))
        {
            bitNumber = (sbyte)value;
        }
        else if (!string.IsNullOrEmpty(token))
        {
            bitNumber = Convert.ToSByte(token, 10);
        }
        // An empty token still returns true with bit number -1, which the callers then reject as
        // an invalid bit target.
        return true;
    }

    private double ResolveVariableOrLiteral(string input, Dictionary<string, double> result)
    {
        // Text starting with 0x is always a literal, even if a variable of that name exists.
        if (input.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return ParseNumericLiteral(input);
        }
        // Variables win over literals; an unknown name such as "speed" reaches double.Parse and
        // throws FormatException.
        return result.TryGetValue(input, out var value) ? value : ParseNumericLiteral(input);
    }

    private double ResolveVariableOrLiteral(string input, Dictionary<string, double> result, ObjectEntryDataType dataType)
    {
        if (input.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            return ParseNumericLiteral(input, dataType);
        }
        return result.TryGetValue(input, out var value) ? value : ParseNumericLiteral(input, dataType);
    }

    /// <summary>
    /// Used for switch case values, where an empty or unparsable value simply means no match; only
    /// format and overflow errors are absorbed, others still propagate.
    /// </summary>
    private bool TryResolveVariableOrLiteral(string input, Dictionary<string, double> result, out double value)
    {
        if (string.IsNullOrEmpty(input))
        {
            value = 0;
            return false;
        }

        try
        {
            value = ResolveVariableOrLiteral(input, result);
            return true;
        }
        catch (Exception ex) when (ex is FormatException or OverflowException)
        {
            value = 0;
            return false;
        }
    }

    private static (string, string) SplitOdAddress(string odAddress)
    {
        // Expects "index:subindex"; text without a colon throws IndexOutOfRangeException, which
        // every caller catches, and parts after a second colon are ignored.
        var parts = odAddress.Split(':');
        return (parts[0], parts[1]);
    }

    private static bool IsConditionPassed(double actualValue, double targetValue, string condition)
    {
        var state = false;
        if (!string.IsNullOrEmpty(condition))
        {
            // "==" and "<>" compare exactly. A NaN operand, as stored by failed reads, fails every
            // operator, and an unknown operator gives false.
            state = condition == ">" && actualValue > targetValue ||
                    condition == ">=" && actualValue >= targetValue ||
                    condition == "==" && Math.Abs(actualValue - targetValue) <= 0 ||
                    condition == "<>" && Math.Abs(actualValue - targetValue) > 0 ||
                    condition == "<=" && actualValue <= targetValue ||
                    condition == "<" && actualValue < targetValue;
        }

        return state;
    }

    private async Task<bool> ExecuteSwitchCaseAsync(PnDSystem system, ScriptingSwitch scriptingSwitch, Dictionary<string, double> result,
        int depth)
    {
        try
        {
            // A switch on a variable that does not exist logs nothing here and returns false,
            // which the caller reports as a switch error.
            if (result.TryGetValue(scriptingSwitch.Variable, out var variableValue))
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteSwitchCase_ExecuteSwitch,
                    scriptingSwitch.Variable, variableValue));
                // Cases are tried in CaseOrderNo order and the first whose value resolves and
                // whose comparison holds is taken; the default case is used when none matches.
                var matchCase = scriptingSwitch.Cases.OrderBy(c => c.CaseOrderNo)
                    .FirstOrDefault(obj =>
                        TryResolveVariableOrLiteral(obj.CaseValue, result, out var c) &&
                        IsConditionPassed(variableValue, c, obj.CaseSign));

                ScriptingSwitchCase caseToExecute;

                if (matchCase != null)
                {
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteSwitchCase_ExecuteCase, matchCase.CaseSign,
                        matchCase.CaseValue));
                    caseToExecute = matchCase;
                }
                else
                {
                    OnLog(Resources.ScriptExecution_ExecuteSwitchCase_ExecuteDefaultCase);
                    caseToExecute = scriptingSwitch.DefaultCase;
                }

                SwitchCaseExecuting?.Invoke(scriptingSwitch, caseToExecute);
                
                var elements = caseToExecute.CaseElements.ToList();
                // The case body works on a copy so variables it defines stay local to the case.
                var caseScope = new Dictionary<string, double>(result); // case scope: reads variables from the outer scope
                await ExecuteElementsAsync(system, elements, caseScope, false, depth + 1);
                // Cleared after the body so a case-scoped exit does not stop the lists around the
                // switch.
                _isCaseExitPending = false; // an exit case ends at its own case body
                // Writes the case's values of outer variables back before the switch reports
                // success.
                MergeReassignedVariables(result, caseScope); // plain assignments inside the case write through to the outer scope

                // A script-scoped exit inside the case still returns true; the enclosing list then
                // stops on the exit flag.
                return !_isInterrupted && !_commandFailed;
            }
        }
        catch (Exception ex)
        {
            var message = string.Format(Resources.ScriptExecution_ExecuteSwitchCase_Error, ex.Message);
            RecordFailure(message);
            OnLog(message);
        }

        return false;
    }

    /// <summary>
    /// Copies assignments the switch case made for existing outer variables back into the outer
    /// scope (case does not start a new variable scope). Variables the case defined itself but
    /// that did not exist outside the case stay local.
    /// </summary>
    private static void MergeReassignedVariables(Dictionary<string, double> outerScope, Dictionary<string, double> caseScope)
    {
        // Iterates a snapshot of the keys because the dictionary is written during the loop.
        // Example: outer {a:1}, case sets a=5 and defines b=2, outer becomes {a:5} and b is
        // dropped.
        foreach (var name in outerScope.Keys.ToList())
        {
            if (caseScope.TryGetValue(name, out var caseValue))
            {
                outerScope[name] = caseValue;
            }
        }
    }

    private async Task<bool> ExecuteReadOdAsync(PnDSystem system, List<string> arguments, Dictionary<string, double> result,
        ScriptingFormat format)
    {
        var state = false;
        // Exactly two arguments: the target variable name, then the OD address.
        if (arguments is { Count: 2 })
        {
            var inputVariableName = arguments[0];
            var inputOdAddress = arguments[1];

            try
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_ExecuteCommand,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.ReadOd)));

                var variableAction = DescribeVariableAction(result, inputVariableName);

                // split target OD info string into its indices
                var (odIndexStr, odSubindexStr) = SplitOdAddress(inputOdAddress);

                // read
                var resultStr = await _odCommandExecutor.ReadOd(system, odIndexStr, odSubindexStr, format);

                // evaluate result
                if (double.TryParse(resultStr, NumberStyles.Any, _cultureInfo, out var resultNumber))
                {
                    // Write back entry to scripting variable
                    result[inputVariableName] = resultNumber;
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_ReadResult, inputVariableName,
                        resultNumber.ToString(_cultureInfo), format.GetDescription(), variableAction));
                }
                else if (resultStr.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
                {
                    // resolve sign from the OD entry's data type (e.g. 0xFF of an INTEGER8 = -1)
                    var odDataType = await _odCommandExecutor.GetDataType(system, odIndexStr, odSubindexStr);
                    result[inputVariableName] = ParseNumericLiteral(resultStr, odDataType);
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_ReadResult, inputVariableName,
                        resultStr, format.GetDescription(), variableAction));
                }
                else
                {
                    // NaN makes every later comparison on this variable false.
                    result[inputVariableName] = double.NaN; // Result is meaningless so can't be converted to double value, but still save it
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_ReadResult, inputVariableName, double.NaN, format.GetDescription(),
                        variableAction));
                }

                state = true;
            }
            catch (Exception ex)
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_Error,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.ReadOd), ex.Message));
                state = false;
            }
        }
        else
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteReadOd_IllegalArgumentCount,
                DescribeArguments(arguments)));
        }

        return state;
    }

    private async Task<bool> ExecuteCalculateFormulaAsync(List<string> arguments, Dictionary<string, double> result)
    {
        try
        {
            // The first argument is the target variable, the second the formula text.
            if (arguments.Count >= 2)
            {
                OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_ExecuteCommand,
                    ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula)));

                var formula = arguments[1];

                // Defense-in-depth: the regex runs below are backtracking regexes over
                // user-controlled input. A 100 ms per-match timeout (see the .Compiled
                // substitution regex) throws for pathological input, which is caught and
                // logged by the surrounding handler. The length cap keeps the inputs small.
                if (formula.Length > MaxFormulaLength)
                {
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_FormulaTooLong,
                        ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula), MaxFormulaLength));
                    return false;
                }

                // Every run of letters (with trailing digits or underscores) is taken as a
                // variable and must exist, so operator words or function names written in letters
                // also have to be defined variables.
                foreach (var variable in ExtractVariables(formula))
                {
                    if (result.TryGetValue(variable, out var val))
                    {
                        // Word boundaries keep "a" from replacing inside "ab". Example: "a*2+b"
                        // with a=3 and b=0.5 becomes "3*2+0.5", which computes 6.5.
                        formula = Regex.Replace(
                            formula,
                            @"\b" + Regex.Escape(variable) + @"\b",
                            _ => val.ToString(CultureInfo.InvariantCulture),
                            RegexOptions.Compiled,
                            TimeSpan.FromMilliseconds(100));
                    }
                    else
                    {
                        OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_MissingVariable,
                            ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula), variable));
                        return false;
                    }
                }

                var variableAction = DescribeVariableAction(result, arguments[0]);

                object computedValue;
                try
                {
                    // Bound DataTable.Compute: it is CPU-bound and has no cancellation hook.
                    // Limit CPU/memory overlap to a few computations, but never hold a slot for a
                    // timed-out runaway expression: release on completion of the computation, and
                    // surface a TimeoutException if the timeout elapses.
                    if (!await s_formulaComputeSemaphore.WaitAsync(s_formulaComputeTimeout, _interruptCts.Token))
                    {
                        throw new TimeoutException();
                    }

                    // The release is attached to the computation itself, so a slot stays occupied
                    // until Compute really finishes, even after this command stopped waiting for
                    // it.
                    var computation = Task.Run(() => new DataTable().Compute(formula, null));
                    _ = computation.ContinueWith(_ => s_formulaComputeSemaphore.Release(), TaskScheduler.Default);
                    // Throws TimeoutException after two seconds or OperationCanceledException on
                    // interrupt while the computation keeps running; a syntax error from Compute
                    // propagates to the outer handler instead.
                    computedValue = await computation.WaitAsync(s_formulaComputeTimeout, _interruptCts.Token);
                }
                catch (TimeoutException)
                {
                    OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_TimeoutReached,
                        ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula)));
                    return false;
                }
                catch (OperationCanceledException)
                {
                    OnLog(Resources.ScriptExecution_Execute_Interrupted);
                    return false;
                }

                // Results that are not numeric, such as a boolean "True", are stored as NaN.
                var computedValueStr = Convert.ToString(computedValue, CultureInfo.InvariantCulture);
                // Parse result as double
                if (double.TryParse(computedValueStr, NumberStyles.Any, CultureInfo.InvariantCulture, out var resultNumber))
                {
                    result[arguments[0]] = resultNumber;
                }
                else
                {
                    result[arguments[0]] = double.NaN;
                }

                OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_Result, arguments[0], computedValueStr,
                    variableAction));

                return true;
            }

            OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_IllegalArgumentCount,
                ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula)));
            return false;

        }
        catch (Exception ex)
        {
            OnLog(string.Format(Resources.ScriptExecution_ExecuteCalculateFormula_Error,
                ScriptingCommand.GetRepresentation(arguments, ScriptingCommandType.CalculateFormula), ex.Message));
        }

        return false;
    }

    /// <summary>
    /// Can be called from another thread; the flag is set first so every level sees the interrupt
    /// even before cancellation completes.
    /// </summary>
    public void Interrupt()
    {
        _isInterrupted = true;
        try
        {
            _interruptCts?.Cancel();
        }
        catch (ObjectDisposedException)
        {
        }
    }

    /// <summary>
    /// Returns distinct identifiers in first-seen order. Example: "x1*2+_y+Speed_2" gives x1, y and
    /// Speed_2, since a digit or underscore never starts a name.
    /// </summary>
    private static List<string> ExtractVariables(string formula)
    {
        var variables = new List<string>();
        var current = new StringBuilder();

        foreach (var ch in formula)
        {
            // Digits and underscores only extend a name already started by a letter.
            var isIdentifierDigit = current.Length > 0 && (char.IsDigit(ch) || ch == '_');
            if (char.IsLetter(ch) || isIdentifierDigit)
            {
                current.Append(ch);
            }
            else if (current.Length > 0)
            {
                variables.Add(current.ToString());
                current.Clear();
            }
        }

        // Flushes a name that runs to the end of the formula.
        if (current.Length > 0)
        {
            variables.Add(current.ToString());
        }

        return variables.Distinct().ToList();
    }
}
