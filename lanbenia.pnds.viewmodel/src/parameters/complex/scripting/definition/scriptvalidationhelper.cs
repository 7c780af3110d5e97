/*
 * Validates a tree of scripting elements (commands, switches with cases, and groups) and answers
 * editor queries about that tree. ValidateScript walks the tree depth-first with an explicit frame
 * stack and carries a set of names in scope. Defining commands add to that set, and each switch
 * case starts again from the scope taken before the switch. It returns the first error with the
 * offending node and case, then makes a second pass over the flattened tree to check waitFor
 * timeout flags. Other members reuse the same traversal to list user variables, find commands by
 * variable or OD address, and compute the names visible before an element. Unreachable switch
 * cases are found by comparing sign and value directly, and otherwise by merging the numeric
 * ranges of earlier cases.
 */
using System.Data;
using System.Globalization;
using System.Text.RegularExpressions;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.Properties;
using lanbenia.pnds.service.operations;
using lanbenia.techbase.numeric;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.definition;

public static partial class ScriptValidationHelper
{
    /// <summary>
    /// Message texts are fetched from Resources on each access. Several are format strings that
    /// receive a variable name, a formula, a case representation or a command type at the call
    /// sites below.
    /// </summary>
    public static string Error_Script_NodesNull
        => Resources.ScriptValidationHelper_Error_Script_NodesNull;

    public static string Error_Command_NotConfigured
        => Resources.ScriptValidationHelper_Error_Command_NotConfigured;

    public static string Error_Command_VariableNameMissing
        => Resources.ScriptValidationHelper_Error_Command_VariableNameMissing;

    public static string Error_Command_InvalidVariableName
        => Resources.ScriptValidationHelper_Error_Command_InvalidVariableName;

    public static string Error_Command_IllegalArgumentCount
        => Resources.ScriptValidationHelper_Error_Command_IllegalArgumentCount;

    public static string Error_Command_VariableNotDefined
        => Resources.ScriptValidationHelper_Error_Command_VariableNotDefined;

    public static string Error_Command_InvalidBitTarget
        => Resources.ScriptValidationHelper_Error_Command_InvalidBitTarget;

    public static string Error_ReadOd_AddressMissing
        => Resources.ScriptValidationHelper_Error_ReadOd_AddressMissing;

    public static string Error_CalculateFormula_FormulaMissing
        => Resources.ScriptValidationHelper_Error_CalculateFormula_FormulaMissing;

    public static string Error_CalculateFormula_VariableNotDefined
        => Resources.ScriptValidationHelper_Error_CalculateFormula_VariableNotDefined;

    public static string Error_CalculateFormula_InvalidSyntax
        => Resources.ScriptValidationHelper_Error_CalculateFormula_InvalidSyntax;

    public static string Error_CalculateFormula_TooLong
        => Resources.ScriptValidationHelper_Error_CalculateFormula_TooLong;

    public static string Error_CalculateFormula_TooComplex
        => Resources.ScriptValidationHelper_Error_CalculateFormula_TooComplex;

    public static string Error_Switch_NotConfigured
        => Resources.ScriptValidationHelper_Error_Switch_NotConfigured;

    public static string Error_Switch_VariableNotDefined
        => Resources.ScriptValidationHelper_Error_Switch_VariableNotDefined;

    public static string Error_WaitFor_TimeoutFlagInUse
        => Resources.ScriptValidationHelper_Error_WaitFor_TimeoutFlagInUse;

    public static string Error_WaitFor_TimeoutFlagNotRead
        => Resources.ScriptValidationHelper_Error_WaitFor_TimeoutFlagNotRead;

    public static string Error_SwitchCase_NotConfigured
        => Resources.ScriptValidationHelper_Error_SwitchCase_NotConfigured;

    public static string Error_SwitchCase_VariableNotDefined
        => Resources.ScriptValidationHelper_Error_SwitchCase_VariableNotDefined;

    public static string Error_SwitchCase_Duplicate
        => Resources.ScriptValidationHelper_Error_SwitchCase_Duplicate;

    public static string Error_SwitchCase_Shadowed
        => Resources.ScriptValidationHelper_Error_SwitchCase_Shadowed;

    public static string Error_SwitchCase_ShadowedByCombination
        => Resources.ScriptValidationHelper_Error_SwitchCase_ShadowedByCombination;

    public static string Warning_SwitchCase_Unreachable
        => Resources.ScriptValidationHelper_Warning_SwitchCase_Unreachable;

    /// <summary>
    /// Numeric-literal pattern shared with NumericLiteral. It is used throughout to tell literals
    /// from variable names, so a value it matches is never treated as a variable.
    /// </summary>
    public static readonly Regex Regex_NumericValue = NumericLiteral.NumericValuePattern;

    /// <summary>
    /// Unanchored, so Matches finds every identifier-like token inside a longer argument or
    /// formula, for example 'count' and 'offset' in 'count*2+offset'. The patterns built here carry
    /// a 100 ms timeout, after which matching throws RegexMatchTimeoutException.
    /// </summary>
    public static readonly Regex Regex_VariableName = new("[a-zA-Z_][a-zA-Z0-9_]*", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Anchored form: the whole string must be one ASCII identifier, so 'a+b' or '1a' do not match.
    /// </summary>
    public static readonly Regex Regex_ExactVariableName = new("^[a-zA-Z_][a-zA-Z0-9_]*$", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// The index is exactly four hex digits and the subindex one or two, each with an optional
    /// lowercase 0x prefix. NormalizeOdAddress relies on these lengths to parse into ushort and
    /// byte.
    /// </summary>
    public static readonly Regex Regex_OdAddress = new("^(?:0x)?[0-9a-fA-F]{4}:(?:0x)?[0-9a-fA-F]{1,2}$", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Unlike Regex_VariableName, this pattern starts with any Unicode letter. It is only used to
    /// replace names before the formula syntax check.
    /// </summary>
    private static readonly Regex Regex_FormulaVariableToken = new(@"\p{L}[\p{L}\p{Nd}_]*", RegexOptions.Compiled, TimeSpan.FromMilliseconds(100));

    /// <summary>
    /// Stack frame over a flat element list: the script root or the children of a group. Groups
    /// reuse the scope set of the enclosing frame, so names they define stay visible after the
    /// group.
    /// </summary>
    private sealed class ElementListFrame : IValidationFrame
    {
        public IEnumerator<ScriptingElementBase> Enumerator;
    }

    /// <summary>
    /// Stack frame for one switch. CaseIndex is -1 until the first case is opened, and
    /// CurrentCaseEnumerator walks the elements of the open case. OuterScope is the copy of the
    /// scope taken when the switch was entered; it starts every case and restores the scope once
    /// the last case finishes.
    /// </summary>
    private sealed class SwitchCasesFrame : IValidationFrame
    {
        public ScriptingSwitch Switch;
        public List<ScriptingSwitchCase> Cases;
        public int CaseIndex = -1;
        /// <summary>
        /// Kept as a mutable struct field of a class, so calling MoveNext on the field advances the
        /// stored enumerator in place and the position survives between loop iterations.
        /// </summary>
        public List<ScriptingElementBase>.Enumerator CurrentCaseEnumerator;
        public HashSet<string> OuterScope;
    }

    /// <summary>
    /// Interval on the real line with separately inclusive ends, used to model which values a case
    /// condition matches. Infinities stand for unbounded sides: '&gt;=,10' becomes [10, +inf] with
    /// both ends flagged inclusive.
    /// </summary>
    private readonly record struct ValueRange(double Low, bool LowInclusive, double High, bool HighInclusive)
    {
        /// <summary>
        /// Empty when the ends cross, or when they meet and either end is open: (5, 5] holds no
        /// value, while [5, 5] holds exactly 5.
        /// </summary>
        public bool IsEmpty => Low > High || (Low == High && (!LowInclusive || !HighInclusive));

        /// <summary>
        /// True when both ranges share at least one value. Each must start before the other ends,
        /// and at a shared bound both sides must include it, so [1, 5] and [5, 9] overlap but [1,
        /// 5) and [5, 9] do not.
        /// </summary>
        public bool Overlaps(ValueRange other)
            => StartsBeforeEndOf(this, other, requireBothInclusive: true) && StartsBeforeEndOf(other, this, requireBothInclusive: true);

        /// <summary>
        /// Looser than Overlaps: meeting at a bound is enough if either side includes it. So [1, 5)
        /// and [5, 9] touch and can be joined without a gap, while [1, 5) and (5, 9] stay apart
        /// because 5 is in neither.
        /// </summary>
        public bool OverlapsOrTouches(ValueRange other)
            => StartsBeforeEndOf(this, other, requireBothInclusive: false) && StartsBeforeEndOf(other, this, requireBothInclusive: false);

        /// <summary>
        /// True when other lies entirely inside this range. At equal bounds this range must include
        /// the bound whenever other does, so [1, 9] contains (1, 9) but (1, 9) does not contain [1,
        /// 9].
        /// </summary>
        public bool Contains(ValueRange other)
            => (Low < other.Low || (Low == other.Low && (LowInclusive || !other.LowInclusive)))
               && (High > other.High || (High == other.High && (HighInclusive || !other.HighInclusive)));

        /// <summary>
        /// Smallest range spanning both. It describes the true union only when the ranges overlap
        /// or touch, which MergeRanges checks before calling it. At equal bounds the end is
        /// inclusive if either side is.
        /// </summary>
        public ValueRange Union(ValueRange other)
        {
            double low;
            bool lowInclusive;
            if (Low < other.Low)
            {
                low = Low;
                lowInclusive = LowInclusive;
            }
            else if (other.Low < Low)
            {
                low = other.Low;
                lowInclusive = other.LowInclusive;
            }
            else
            {
                low = Low;
                lowInclusive = LowInclusive || other.LowInclusive;
            }

            double high;
            bool highInclusive;
            if (High > other.High)
            {
                high = High;
                highInclusive = HighInclusive;
            }
            else if (other.High > High)
            {
                high = other.High;
                highInclusive = other.HighInclusive;
            }
            else
            {
                high = High;
                highInclusive = HighInclusive || other.HighInclusive;
            }

            return new ValueRange(low, lowInclusive, high, highInclusive);
        }

        /// <summary>
        /// Compares first's low end with second's high end. With requireBothInclusive, a shared
        /// bound counts only if both sides include it; otherwise one inclusive side is enough.
        /// </summary>
        private static bool StartsBeforeEndOf(ValueRange first, ValueRange second, bool requireBothInclusive) =>
            first.Low < second.High || (first.Low == second.High && (requireBothInclusive
                ? first.LowInclusive && second.HighInclusive
                : first.LowInclusive || second.HighInclusive));
    }

    /// <summary>
    /// Returns an empty message and null nodes when the script is valid. Otherwise it returns the
    /// first error in tree order, the element it belongs to and, for case errors, the case.
    /// Elements are visited in script order, so scope checks see only names defined earlier.
    /// </summary>
    public static (string ErrorMessage, ScriptingElementBase? ErrorNode, ScriptingSwitchCase? ErrorCase) ValidateScript(
        IEnumerable<ScriptingElementBase> rootElements)
    {
        if (rootElements is null)
        {
            return (Error_Script_NodesNull, null, null);
        }

        // An explicit stack replaces recursion. Each loop iteration advances the top frame by one
        // step, which either handles one element, opens the next switch case, or pops a finished
        // frame.
        var stack = new Stack<IValidationFrame>();
        stack.Push(new ElementListFrame { Enumerator = rootElements.GetEnumerator() });

        // Names defined so far on the current path. Commands add to it, and the switch frame may
        // replace it with a fresh copy, which is why it is passed by ref there.
        var currentScope = new HashSet<string>();

        while (stack.Count > 0)
        {
            // Only one frame step runs per iteration, so a frame pushed by ProcessElement for a
            // group or switch is drained before the rest of its parent list continues.
            var (error, errorNode, errorCase) = stack.Peek() switch
            {
                ElementListFrame listFrame => AdvanceElementListFrame(listFrame, stack, currentScope),
                SwitchCasesFrame switchFrame => AdvanceSwitchCasesFrame(switchFrame, stack, ref currentScope),
                _ => (null, null, null),
            };
            if (!string.IsNullOrEmpty(error))
            {
                return (error, errorNode, errorCase);
            }
        }

        // Runs only after the structural pass found no error. It flattens the whole tree again, so
        // flags are checked across case boundaries rather than within one scope.
        var (timeoutError, timeoutErrorNode) = ValidateTimeoutFlagUsage(rootElements);
        if (!string.IsNullOrEmpty(timeoutError))
        {
            return (timeoutError, timeoutErrorNode, null);
        }

        // An empty message, not null, marks a valid script for callers.
        return (string.Empty, null, null);
    }

    /// <summary>
    /// Validates the timeout flags of waitFor commands: a flag must not be a variable that is
    /// defined by a readNumericEntry or calculateFormula command, and it must be read before
    /// another waitFor rewrites it.
    /// </summary>
    private static (string ErrorMessage, ScriptingElementBase? ErrorNode) ValidateTimeoutFlagUsage(
        IEnumerable<ScriptingElementBase> rootElements)
    {
        // Flattened pre-order list in which switch cases and group contents appear in place, so
        // 'after the wait' means later in this list.
        var elements = EnumerateElements(rootElements).Select(entry => entry.Element).ToList();
        // Names used as the first argument of ReadOd or CalculateFormula commands anywhere in the
        // script. A timeout flag sharing one of these names is rejected wherever it appears.
        var usedTimeoutFlags = new HashSet<string>(
            elements.OfType<ScriptingCommand>()
                .Where(command => command.CommandType is ScriptingCommandType.ReadOd or ScriptingCommandType.CalculateFormula)
                .Select(command => command.Arguments.ElementAtOrDefault(0)?.Trim())
                .Where(name => !string.IsNullOrEmpty(name)));

        for (var index = 0; index < elements.Count; index++)
        {
            if (elements[index] is not ScriptingCommand command || command.CommandType != ScriptingCommandType.WaitFor)
            {
                continue;
            }

            // The sixth argument holds the timeout flag; a blank or missing one means the wait
            // sets no flag.
            var timeoutFlag = command.Arguments.ElementAtOrDefault(5)?.Trim();
            if (string.IsNullOrEmpty(timeoutFlag))
            {
                continue;
            }

            if (usedTimeoutFlags.Contains(timeoutFlag))
            {
                return (string.Format(Error_WaitFor_TimeoutFlagInUse, timeoutFlag), command);
            }

            // Example: if a waitFor at list position 4 writes flag 'tmo', the scan starts at
            // position 5. It needs an element that reads 'tmo' before any other waitFor writes it.
            if (!IsReadBeforeRewritten(elements, index + 1, timeoutFlag))
            {
                return (string.Format(Error_WaitFor_TimeoutFlagNotRead, timeoutFlag), command);
            }
        }

        return (null, null);
    }

    private static bool IsReadBeforeRewritten(List<ScriptingElementBase> elements, int startIndex, string timeoutFlag)
    {
        // Scans the elements after the wait in order: the flag has to be read before the next
        // waitFor that writes the same flag.
        foreach (var element in elements.Skip(startIndex))
        {
            // The read test comes first, so a waitFor that reads the flag in one of its other
            // arguments counts as a read even if it also rewrites the flag.
            if (ReadsVariable(element, timeoutFlag))
            {
                return true;
            }

            if (element is ScriptingCommand { CommandType: ScriptingCommandType.WaitFor } waitForCommand)
            {
                if (waitForCommand.Arguments.ElementAtOrDefault(5)?.Trim() == timeoutFlag)
                {
                    // The flag is rewritten without having been read.
                    return false;
                }
            }
        }

        // The flag is never read afterwards.
        return false;
    }

    /// <summary>
    /// A switch reads a name through its variable or through any case value equal to it. A command
    /// reads it when an argument other than the one it writes contains it as an identifier token.
    /// Commands with null Arguments, and all other elements, read nothing.
    /// </summary>
    private static bool ReadsVariable(ScriptingElementBase element, string variableName)
    {
        // The argument a command writes to does not count as a read.
        switch (element)
        {
            case ScriptingSwitch scriptingSwitch:
                return scriptingSwitch.Variable?.Trim() == variableName
                       || scriptingSwitch.AllCases.Any(switchCase => switchCase.CaseValue?.Trim() == variableName);
            case ScriptingCommand { Arguments: not null } scriptingCommand:
                // -1 matches no index, so for other command types every argument is searched.
                var writtenIndex = scriptingCommand.CommandType switch
                {
                    ScriptingCommandType.ReadOd or ScriptingCommandType.CalculateFormula => 0,
                    ScriptingCommandType.WaitFor => 5,
                    _ => -1
                };
                // Token matching finds 'tmo' in 'tmo == 1' but not in 'tmo2', because a match must
                // equal the whole name.
                return scriptingCommand.Arguments.Where((argument, index) => index != writtenIndex && argument is not null)
                    .Any(argument => Regex_VariableName.Matches(argument).Any(match => match.Value == variableName));
            default:
                return false;
        }
    }

    /// <summary>
    /// One step for a list frame: pop it when the list is exhausted, otherwise validate the next
    /// element. List frames never carry a case, so the third result is always null.
    /// </summary>
    private static (string ErrorMessage, ScriptingElementBase? ErrorNode, ScriptingSwitchCase? ErrorCase) AdvanceElementListFrame(
        ElementListFrame listFrame, Stack<IValidationFrame> stack, HashSet<string> currentScope)
    {
        if (!listFrame.Enumerator.MoveNext())
        {
            stack.Pop();
            return (null, null, null);
        }

        var (error, errorNode) = ProcessElement(listFrame.Enumerator.Current, stack, currentScope);
        return (error, errorNode, null);
    }

    /// <summary>
    /// One step for a switch frame. While a case is open, its next element is processed. When that
    /// case runs out, the next case is opened, and after the last case the frame is popped.
    /// </summary>
    private static (string ErrorMessage, ScriptingElementBase? ErrorNode, ScriptingSwitchCase? ErrorCase) AdvanceSwitchCasesFrame(
        SwitchCasesFrame switchFrame, Stack<IValidationFrame> stack, ref HashSet<string> currentScope)
    {
        // The CaseIndex guard keeps MoveNext from being called before the first case has assigned
        // the enumerator.
        if (switchFrame.CaseIndex >= 0 && switchFrame.CurrentCaseEnumerator.MoveNext())
        {
            var (error, errorNode) = ProcessElement(switchFrame.CurrentCaseEnumerator.Current, stack, currentScope);
            return (error, errorNode, null);
        }

        switchFrame.CaseIndex++;
        if (switchFrame.CaseIndex >= switchFrame.Cases.Count)
        {
            stack.Pop();
            // Leaving the switch restores the scope from before it, so a name defined only inside
            // a case is not in scope after the switch.
            currentScope = new HashSet<string>(switchFrame.OuterScope);
            return (null, null, null);
        }

        // Each case starts with the scope from before the switch, so declarations from
        // previous cases must not satisfy its variable references.
        currentScope = new HashSet<string>(switchFrame.OuterScope);

        var switchCase = switchFrame.Cases[switchFrame.CaseIndex];
        // The case value must be defined in the outer scope, and only then is the case checked for
        // being unreachable behind earlier cases. Either error points at the switch and names the
        // case.
        var caseError = ValidateNodeSwitchCase(switchCase, currentScope);
        if (string.IsNullOrEmpty(caseError))
        {
            // Coverage is looked up among Switch.Cases by reference and evaluated in CaseOrderNo
            // order. A case that comes first, or is not found there, gets an empty list.
            var coveringCases = FindCoveringCases(switchFrame.Switch.Cases, switchCase);
            if (coveringCases is { Count: > 0 })
            {
                caseError = GetUnreachableCaseError(switchCase, coveringCases);
            }
        }

        if (!string.IsNullOrEmpty(caseError))
        {
            return (caseError, switchFrame.Switch, switchCase);
        }

        // The next call starts consuming this case's elements through the guarded MoveNext branch
        // above.
        switchFrame.CurrentCaseEnumerator = switchCase.CaseElements.GetEnumerator();
        return (null, null, null);
    }

    /// <summary>
    /// Commands are validated against the scope and may extend it. A valid switch gets a frame
    /// holding a snapshot of the scope, and a group gets a list frame over its elements. Other
    /// element types pass without checks.
    /// </summary>
    private static (string ErrorMessage, ScriptingElementBase? ErrorNode) ProcessElement(
        ScriptingElementBase element, Stack<IValidationFrame> stack, HashSet<string> currentScope)
    {
        switch (element)
        {
            case ScriptingCommand scriptingCommand:
            {
                var error = ValidateNodeCommand(scriptingCommand, currentScope);
                return string.IsNullOrEmpty(error) ? (null, null) : (error, scriptingCommand);
            }
            case ScriptingSwitch scriptingSwitch:
            {
                var error = ValidateNodeSwitch(scriptingSwitch, currentScope);
                if (!string.IsNullOrEmpty(error))
                {
                    return (error, scriptingSwitch);
                }

                // OuterScope is a copy, so names added inside the cases cannot change the
                // snapshot.
                stack.Push(new SwitchCasesFrame
                {
                    Switch = scriptingSwitch,
                    Cases = scriptingSwitch.AllCases.ToList(),
                    OuterScope = new HashSet<string>(currentScope)
                });
                return (null, null);
            }
            case ScriptingGroup scriptingGroup:
                stack.Push(new ElementListFrame
                {
                    Enumerator = scriptingGroup.Elements.GetEnumerator()
                });
                return (null, null);
            default:
                return (null, null);
        }
    }

    /// <summary>
    /// Depth-first pre-order walk that yields each element with its switch nesting depth and an ID
    /// of OrderNo values joined by '-'. Example: the element with OrderNo 1 in the second case of
    /// the root-level switch with OrderNo 3 gets depth 1 and ID '03-02-01'.
    /// </summary>
    private static IEnumerable<(ScriptingElementBase Element, int Depth, string DottedID)> EnumerateElements(
        IEnumerable<ScriptingElementBase> rootElements)
    {
        var stack = new Stack<(IEnumerator<ScriptingElementBase> Enumerator, int[] OrderPath, int Depth)>();
        stack.Push((rootElements.GetEnumerator(), [], 0));

        while (stack.Count > 0)
        {
            var frame = stack.Peek();
            if (!frame.Enumerator.MoveNext())
            {
                stack.Pop();
                continue;
            }

            var element = frame.Enumerator.Current;
            // D2 only pads, so numbers of three or more digits print in full.
            var orderPath = frame.OrderPath.Append(element.OrderNo).ToArray();
            var dottedId = string.Join("-", orderPath.Select(n => n.ToString("D2")));
            yield return (element, frame.Depth, dottedId);

            switch (element)
            {
                case ScriptingSwitch scriptingSwitch:
                    var switchOrderPath = frame.OrderPath.Append(scriptingSwitch.OrderNo).ToArray();
                    var switchCases = scriptingSwitch.AllCases.ToList();
                    // Cases are pushed in reverse so the first case is on top of the stack and its
                    // elements come out first. The case number in the path is its 1-based position
                    // in AllCases.
                    for (var i = switchCases.Count - 1; i >= 0; i--)
                    {
                        stack.Push((switchCases[i].CaseElements.GetEnumerator(), switchOrderPath.Append(i + 1).ToArray(), frame.Depth + 1));
                    }

                    break;
                case ScriptingGroup scriptingGroup:
                    // Group children inherit the path and depth of the frame holding the group,
                    // not the group's OrderNo, so they share the group's ID prefix.
                    stack.Push((scriptingGroup.Elements.GetEnumerator(), frame.OrderPath, frame.Depth));
                    break;
            }
        }
    }

    /// <summary>
    /// Walks the branch structure and returns all definitions that are in scope *before* the given
    /// element - including variables that were set earlier in the same or enclosing branches.
    /// The returned set is a copy.
    /// </summary>
    public static HashSet<string>? GetVariablesInScopeBefore(IEnumerable<ScriptingElementBase> rootElements, ScriptingElementBase target)
    {
        if (rootElements is null || target is null)
        {
            return null;
        }

        // Each frame carries the scope to restore when it ends. For case frames this is the scope
        // at switch entry; for the root and for groups it is null, so their definitions stay
        // visible.
        var stack = new Stack<(IEnumerator<ScriptingElementBase> Enumerator, HashSet<string> Branch)>();
        stack.Push((rootElements.GetEnumerator(), null));

        var accumulated = new HashSet<string>();
        while (stack.Count > 0)
        {
            var (enumerator, branch) = stack.Peek();
            if (!enumerator.MoveNext())
            {
                stack.Pop();
                // Restoring after every case also gives each following case a fresh start. Because
                // a copy is taken, the entry set shared by all cases of the switch is never
                // modified.
                if (branch != null)
                {
                    // The branch scope closed: whatever it declared is not visible afterwards.
                    accumulated = new HashSet<string>(branch);
                }

                continue;
            }

            var element = enumerator.Current;
            // Compared with ==, so the target must be an element reached in this walk; if it is
            // never reached, the method returns null.
            if (element == target)
            {
                return new HashSet<string>(accumulated);
            }

            switch (element)
            {
                case ScriptingCommand scriptingCommand:
                {
                    // Only ReadOd and CalculateFormula define names here. waitFor timeout flags,
                    // which ValidateScript adds to its scope, are not included.
                    if (scriptingCommand.CommandType is not (ScriptingCommandType.ReadOd or ScriptingCommandType.CalculateFormula))
                    {
                        continue;
                    }

                    var defined = scriptingCommand.Arguments.ElementAtOrDefault(0)?.Trim();
                    // Blank names and numeric-looking first arguments define nothing.
                    if (string.IsNullOrEmpty(defined) || Regex_NumericValue.IsMatch(defined))
                    {
                        continue;
                    }

                    accumulated.Add(defined);
                    break;
                }
                case ScriptingSwitch scriptingSwitch:
                {
                    // Snapshot taken before entering the switch; the switch variable and case
                    // values themselves are not examined.
                    var entryScope = new HashSet<string>(accumulated);
                    var switchCases = scriptingSwitch.AllCases.ToList();
                    for (var i = switchCases.Count - 1; i >= 0; i--)
                    {
                        stack.Push((switchCases[i].CaseElements.GetEnumerator(), entryScope));
                    }

                    break;
                }
                case ScriptingGroup scriptingGroup:
                    stack.Push((scriptingGroup.Elements.GetEnumerator(), null));
                    break;
            }
        }

        return null;
    }

    /// <summary>
    /// Collects every variable defined by a command of the script, in the order of the element
    /// tree: the defining argument of readNumericEntry/calculateFormula and the timeout flag of waitFor.
    /// </summary>
    public static List<ScriptUserVariable> GetUserVariables(IEnumerable<ScriptingElementBase> rootElements)
    {
        var result = new List<ScriptUserVariable>();
        if (rootElements is null)
        {
            return result;
        }

        // A name defined by several commands appears once per command, each entry with its own
        // depth and dotted ID.
        foreach (var (element, depth, dottedId) in EnumerateElements(rootElements))
        {
            if (element is not ScriptingCommand { } scriptingCommand)
            {
                continue;
            }

            // the argument position that defines a variable
            var definingArgumentIndex = scriptingCommand.CommandType switch
            {
                ScriptingCommandType.ReadOd or ScriptingCommandType.CalculateFormula => 0,
                ScriptingCommandType.WaitFor => 5,
                _ => -1
            };
            if (definingArgumentIndex < 0)
            {
                continue;
            }

            // Blank and numeric-looking names are skipped. Other text is taken as a name without
            // checking it against Regex_ExactVariableName.
            var variableName = scriptingCommand.Arguments.ElementAtOrDefault(definingArgumentIndex)?.Trim();
            if (string.IsNullOrWhiteSpace(variableName) || Regex_NumericValue.IsMatch(variableName))
            {
                continue;
            }

            result.Add(new ScriptUserVariable(variableName, scriptingCommand, depth, dottedId));
        }

        return result;
    }

    /// <summary>
    /// Finds all commands that reference the given variable name as argument.
    /// </summary>
    public static List<ScriptingCommand> FindNodesUsingVariable(IEnumerable<ScriptingElementBase> rootElements, string variableName)
    {
        var result = new List<ScriptingCommand>();
        if (rootElements is null || string.IsNullOrWhiteSpace(variableName))
        {
            return result;
        }

        foreach (var (element, _, _) in EnumerateElements(rootElements))
        {
            // Every argument counts, including the one a command writes to, so defining commands
            // are found too. Switches are never returned because only commands are matched.
            if (element is ScriptingCommand { Arguments: not null } scriptingCommand
                && scriptingCommand.Arguments.Any(argument => argument is not null && Regex_VariableName.Matches(argument).Cast<Match>().Any(match => match.Value == variableName)))
            {
                result.Add(scriptingCommand);
            }
        }

        return result;
    }

    /// <summary>
    /// Finds all commands that use the same OD address as argument.
    /// The address is compared in its normalized (index:subindex) hexadecimal notation, without 0x prefixes.
    /// </summary>
    public static List<ScriptingCommand> FindNodesUsingOdAddress(IEnumerable<ScriptingElementBase> rootElements, string odAddress)
    {
        var result = new List<ScriptingCommand>();
        // The target must itself be a well-formed address; otherwise no command can match and the
        // list stays empty.
        if (rootElements is null || odAddress is null || !Regex_OdAddress.IsMatch(odAddress.Trim()))
        {
            return result;
        }

        var normalizedTarget = NormalizeOdAddress(odAddress.Trim());
        foreach (var (element, _, _) in EnumerateElements(rootElements))
        {
            if (element is ScriptingCommand { Arguments: not null } scriptingCommand
                && scriptingCommand.Arguments.Any(argument => argument is not null && Regex_OdAddress.IsMatch(argument.Trim()) && NormalizeOdAddress(argument.Trim()) == normalizedTarget))
            {
                result.Add(scriptingCommand);
            }
        }

        return result;
    }

    /// <summary>
    /// Normalizes an index:subindex address to a canonical uppercase hexadecimal form, so that e.g. 0x6064:0, 6064:00 and 6064:0x00 compare as equal.
    /// </summary>
    private static string NormalizeOdAddress(string odAddress)
    {
        // Expects input that already matched Regex_OdAddress, so the four index digits fit a
        // ushort and the subindex digits fit a byte. The 0x prefix is stripped because
        // NumberStyles.HexNumber does not accept it.
        var parts = odAddress.Split(':');
        var index = ushort.Parse(parts[0].Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        var subIndex = byte.Parse(parts[1].Replace("0x", string.Empty, StringComparison.OrdinalIgnoreCase), NumberStyles.HexNumber, CultureInfo.InvariantCulture);
        return $"{index:X4}:{subIndex:X2}";
    }

    /// <summary>
    /// Returns an empty string when the command is valid. Defining commands add their output name
    /// to variablesList as a side effect, so callers must validate commands in script order.
    /// </summary>
    private static string ValidateNodeCommand(ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        switch (scriptingCommand.CommandType)
        {
            case ScriptingCommandType.ReadOd:
                if (string.IsNullOrWhiteSpace(scriptingCommand.Arguments.ElementAtOrDefault(1)))
                {
                    return Error_ReadOd_AddressMissing;
                }

                return ValidateDefiningCommand(scriptingCommand, variablesList);
            case ScriptingCommandType.CalculateFormula:
                if (string.IsNullOrWhiteSpace(scriptingCommand.Arguments.ElementAtOrDefault(1)))
                {
                    return Error_CalculateFormula_FormulaMissing;
                }

                // Formula names are checked before syntax, so an undefined name is reported even
                // when the formula is also malformed.
                var variableFormulaOutput = ValidateFormulaArguments(scriptingCommand, variablesList);
                if (!string.IsNullOrEmpty(variableFormulaOutput))
                {
                    return variableFormulaOutput;
                }

                var formula = scriptingCommand.Arguments.ElementAtOrDefault(1);
                if (!TryValidateFormulaSyntax(formula, out var formulaSyntaxError))
                {
                    return string.Format(Error_CalculateFormula_InvalidSyntax, formula.Trim(), formulaSyntaxError);
                }

                return ValidateDefiningCommand(scriptingCommand, variablesList);
            default:
                // For waitFor, the timeout flag is added to the scope only after the other
                // arguments pass, so those arguments cannot refer to the flag the same command
                // sets.
                var argumentError = ValidateCommandArguments(scriptingCommand, variablesList);
                return string.IsNullOrEmpty(argumentError) && scriptingCommand.CommandType == ScriptingCommandType.WaitFor
                    ? ValidateTimeoutFlagArgument(scriptingCommand, variablesList)
                    : argumentError;
        }
    }

    /// <summary>
    /// The optional sixth argument of waitFor defines the timeout flag. When it is given, it has to be
    /// a valid variable name and is added to the variables in scope.
    /// </summary>
    private static string ValidateTimeoutFlagArgument(ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        // Only the form of the flag name is checked here. Clashes with defining commands and the
        // read-before-rewrite rule are checked afterwards by ValidateTimeoutFlagUsage.
        var timeoutFlag = scriptingCommand.Arguments.ElementAtOrDefault(5);
        if (string.IsNullOrWhiteSpace(timeoutFlag))
        {
            return string.Empty;
        }

        timeoutFlag = timeoutFlag.Trim();
        if (!IsVariable(timeoutFlag))
        {
            return string.Format(Error_Command_InvalidVariableName, timeoutFlag);
        }

        variablesList.Add(timeoutFlag);
        return string.Empty;
    }

    private static string ValidateDefiningCommand(ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        // readNumericEntry and calculateFormula define their output variable as first argument
        var definedVariable = scriptingCommand.Arguments.ElementAtOrDefault(0);
        if (string.IsNullOrWhiteSpace(definedVariable))
        {
            return Error_Command_VariableNameMissing;
        }

        definedVariable = definedVariable.Trim();
        // Only numeric-looking names are rejected; other text is added as is after trimming.
        // Defining the same name again changes nothing, because the scope is a set.
        if (Regex_NumericValue.IsMatch(definedVariable))
        {
            return string.Format(Error_Command_InvalidVariableName, definedVariable);
        }

        variablesList.Add(definedVariable);
        return string.Empty;
    }

    private static string ValidateCommandArguments(ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        // The count is checked first because the collectors below dereference Arguments with the
        // null-forgiving operator. For writeOD, sleep and waitFor, a null list gives a count of 0,
        // which always fails the count check.
        var argumentCountError = ValidateArgumentCount(scriptingCommand);
        if (!string.IsNullOrEmpty(argumentCountError))
        {
            return argumentCountError;
        }

        var (argumentsToCheck, targetError) = CollectArgumentsToCheck(scriptingCommand, variablesList);
        if (!string.IsNullOrEmpty(targetError))
        {
            return targetError;
        }

        return ValidateArgumentsInScope(argumentsToCheck, variablesList);
    }

    private static string ValidateArgumentCount(ScriptingCommand scriptingCommand)
    {
        // Blank entries count toward the total, so empty arguments can push writeOD or waitFor
        // over their limits.
        var argumentCount = scriptingCommand.Arguments?.Count ?? 0;

        var nonEmptyArgumentCount = scriptingCommand.Arguments?.Count(a => !string.IsNullOrWhiteSpace(a)) ?? 0;

        // For sleep only non-empty arguments count.
        var isValidArgumentCount = scriptingCommand.CommandType switch
        {
            ScriptingCommandType.WriteOd => argumentCount is >= 2 and <= 3,
            ScriptingCommandType.Sleep => nonEmptyArgumentCount == 1,
            ScriptingCommandType.WaitFor => argumentCount is >= 3 and <= 6,
            _ => true
        };

        // Example: sleep with ['', '500'] has one non-empty argument and passes, while waitFor
        // with two arguments fails. Command types other than the three listed accept any count.
        return isValidArgumentCount
            ? string.Empty
            : string.Format(Error_Command_IllegalArgumentCount, scriptingCommand.CommandType);
    }

    /// <summary>
    /// Each command type selects the arguments that must be numeric or defined. Types without an
    /// entry check nothing beyond the count.
    /// </summary>
    private static (HashSet<string> ArgumentsToCheck, string Error) CollectArgumentsToCheck(
        ScriptingCommand scriptingCommand, HashSet<string> variablesList) =>
        scriptingCommand.CommandType switch
        {
            ScriptingCommandType.WriteOd =>
                CollectWriteOdArguments(scriptingCommand, variablesList),
            ScriptingCommandType.Sleep =>
                (CollectSleepArguments(scriptingCommand), string.Empty),
            ScriptingCommandType.WaitFor =>
                CollectWaitForArguments(scriptingCommand, variablesList),
            _ => ([], string.Empty)
        };

    /// <summary>
    /// writeOD: only the value argument is checked for scope. The bit target validation reports its
    /// own error message when it fails.
    /// </summary>
    private static (HashSet<string> ArgumentsToCheck, string Error) CollectWriteOdArguments(
        ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        var argumentsToCheck = new HashSet<string>();
        // Index 1 holds the value; index 0 is not scope-checked here.
        var valueArgumentValue = scriptingCommand.Arguments!.ElementAtOrDefault(1);
        if (!string.IsNullOrWhiteSpace(valueArgumentValue))
        {
            argumentsToCheck.Add(valueArgumentValue.Trim());
        }

        return (argumentsToCheck, ValidateBitTargetArgument(scriptingCommand.Arguments.ElementAtOrDefault(2), variablesList) ?? string.Empty);
    }

    private static HashSet<string> CollectSleepArguments(ScriptingCommand scriptingCommand)
    {
        var argumentsToCheck = new HashSet<string>();
        var sleepArgumentValue = scriptingCommand.Arguments!.ElementAtOrDefault(0);
        if (!string.IsNullOrWhiteSpace(sleepArgumentValue))
        {
            argumentsToCheck.Add(sleepArgumentValue.Trim());
        }

        return argumentsToCheck;
    }

    /// <summary>
    /// waitFor: the expected and unexpected state arguments are checked for scope. The bit target validation reports
    /// its own error message when it fails.
    /// </summary>
    private static (HashSet<string> ArgumentsToCheck, string Error) CollectWaitForArguments(
        ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        var argumentsToCheck = new HashSet<string>();
        var expectedStateArgumentValue = scriptingCommand.Arguments!.ElementAtOrDefault(2);
        if (!string.IsNullOrWhiteSpace(expectedStateArgumentValue))
        {
            argumentsToCheck.Add(expectedStateArgumentValue.Trim());
        }

        var unexpectedStateArgumentValue = scriptingCommand.Arguments!.ElementAtOrDefault(3);
        if (!string.IsNullOrWhiteSpace(unexpectedStateArgumentValue))
        {
            argumentsToCheck.Add(unexpectedStateArgumentValue.Trim());
        }

        return (argumentsToCheck, ValidateBitTargetArgument(scriptingCommand.Arguments!.ElementAtOrDefault(4), variablesList) ?? string.Empty);
    }

    private static string ValidateArgumentsInScope(HashSet<string> argumentsToCheck, HashSet<string> variablesList)
    {
        // The whole trimmed argument must be a literal or a defined name, so an expression such as
        // 'a+1' is reported as undefined. With several undefined names, the one reported depends
        // on set enumeration order.
        foreach (var argumentToCheck in argumentsToCheck.Where(argumentToCheck => !Regex_NumericValue.IsMatch(argumentToCheck) && !variablesList.Contains(argumentToCheck)))
        {
            return string.Format(Error_Command_VariableNotDefined, argumentToCheck);
        }

        return string.Empty;
    }

    /// <summary>
    /// Bit target of writeOD and waitFor: a bit number 0..31, a 32-bit hexadecimal mask or a defined
    /// variable. An empty bit target, or one that can not be split, is not checked.
    /// </summary>
    private static string ValidateBitTargetArgument(string bitTargetArgument, HashSet<string> variablesList)
    {
        // Returns an empty string for success; the callers' ?? string.Empty maps any null result
        // to success as well.
        if (string.IsNullOrWhiteSpace(bitTargetArgument)
            || !BitTargetFormat.TrySplit(bitTargetArgument, out var bitTargetToken, out _)
            || string.IsNullOrWhiteSpace(bitTargetToken))
        {
            return string.Empty;
        }

        bitTargetToken = bitTargetToken.Trim();
        // For a mask token, the two leading characters are skipped and the rest is parsed as hex
        // into a ulong, which must fit 32 bits. Digits FFFFFFFF pass, while 100000000 exceeds
        // uint.MaxValue and is reported.
        if (BitTargetFormat.IsMaskToken(bitTargetToken))
        {
            var maskParsed = ulong.TryParse(bitTargetToken[2..], NumberStyles.HexNumber, CultureInfo.InvariantCulture, out var mask);
            return maskParsed && mask <= uint.MaxValue ? string.Empty : string.Format(Error_Command_InvalidBitTarget, bitTargetArgument);
        }

        // A non-numeric token is a variable reference and must be in scope.
        if (!Regex_NumericValue.IsMatch(bitTargetToken))
        {
            return variablesList.Contains(bitTargetToken) ? string.Empty : string.Format(Error_Command_VariableNotDefined, bitTargetToken);
        }

        // Parsing into sbyte rejects non-integers and values outside -128..127, and the range
        // check then narrows to 0..31. '7' passes, while '40' and '200' are both reported with the
        // full argument text.
        var bitParsed = sbyte.TryParse(bitTargetToken, NumberStyles.Integer, CultureInfo.InvariantCulture, out var bitNumber);
        return bitParsed && bitNumber is >= 0 and <= 31 ? string.Empty : string.Format(Error_Command_InvalidBitTarget, bitTargetArgument);
    }

    /// <summary>
    /// Returns true if the trimmed value is exactly a variable name.
    /// </summary>
    public static bool IsVariable(string value) =>
        !string.IsNullOrWhiteSpace(value) && Regex_ExactVariableName.IsMatch(value.Trim());

    /// <summary>
    /// Accepts a numeric literal or an exact identifier after trimming; expressions and blank text
    /// return false.
    /// </summary>
    public static bool IsNumericOrVariable(string value) =>
        !string.IsNullOrWhiteSpace(value) && (Regex_NumericValue.IsMatch(value.Trim()) || Regex_ExactVariableName.IsMatch(value.Trim()));

    /// <summary>
    /// Returns true if two switch case conditions match the same values: either sign and value are
    /// equal, or each condition shadows the other.
    /// </summary>
    public static bool IsSameCaseCondition(string signA, string valueA, string signB, string valueB)
    {
        // A blank first sign never matches, even against another blank sign.
        if (string.IsNullOrWhiteSpace(signA))
        {
            return false;
        }

        if (string.Equals(signA, signB, StringComparison.Ordinal) && string.Equals(valueA, valueB, StringComparison.Ordinal))
        {
            return true;
        }

        // Mutual shadowing catches conditions written differently that match the same values, such
        // as '==,5' and '==,5.0', or '==,0x10' and '==,16'.
        return IsShadowedBy(signA, valueA, signB, valueB) && IsShadowedBy(signB, valueB, signA, valueA);
    }

    /// <summary>
    /// Returns true if <c>earlierSign/earlierValue</c> matches every value that <c>laterSign/laterValue</c> matches
    /// as well, i.e. the later case is unreachable whenever the earlier one is evaluated before.
    /// </summary>
    public static bool IsShadowedBy(string earlierSign, string earlierValue, string laterSign, string laterValue)
    {
        // comparison is the sign of earlierValue minus laterValue. Both values must be literals or
        // the same variable name; otherwise nothing is shadowed.
        if (!IsCompareSign(earlierSign) || !IsCompareSign(laterSign) || !TryCompareCaseValues(earlierValue, laterValue, out var comparison))
        {
            return false;
        }

        // Each arm asks whether every value the later condition matches also satisfies the earlier
        // one. Earlier '>,3' with later '==,5' gives comparison -1, and 5 > 3, so the later case
        // is shadowed. Earlier '<>,3' shadows '>=,5', but '<>,5' does not, because 5 itself fails
        // it.
        return laterSign switch
        {
            "==" => IsMatchedBy(earlierSign, comparison),
            "<>" => earlierSign == "<>" && comparison == 0,
            ">" => (earlierSign == ">" || earlierSign == ">=" || earlierSign == "<>") && comparison <= 0,
            ">=" => (earlierSign == ">=" && comparison <= 0) ||
                    ((earlierSign == ">" || earlierSign == "<>") && comparison < 0),
            "<" => (earlierSign == "<" || earlierSign == "<=" || earlierSign == "<>") && comparison >= 0,
            "<=" => (earlierSign == "<=" && comparison >= 0) ||
                    ((earlierSign == "<" || earlierSign == "<>") && comparison > 0),
            _ => false
        };
    }

    /// <summary>
    /// Returns the earlier cases (in <c>CaseOrderNo</c> order) that alone or together match every value
    /// the given case matches. The result is empty if the case is reachable.
    /// </summary>
    public static IReadOnlyList<ScriptingSwitchCase> FindCoveringCases(IEnumerable<ScriptingSwitchCase> cases, ScriptingSwitchCase target)
    {
        if (cases is null || target is null)
        {
            return [];
        }

        // Cases are put in CaseOrderNo order first. The target is found by reference, and the
        // first case, or a case missing from the list, has nothing before it.
        var ordered = GetEvaluationOrder(cases);
        var index = ordered.FindIndex(c => c == target);
        return index > 0 ? FindCoveringCases(ordered, index) : [];
    }

    /// <summary>
    /// Finds all cases that are completely covered by the cases evaluated before them.
    /// </summary>
    public static IReadOnlyList<(ScriptingSwitchCase UnreachableCase, IReadOnlyList<ScriptingSwitchCase> CoveredBy)> FindUnreachableCases(IEnumerable<ScriptingSwitchCase> cases)
    {
        var result = new List<(ScriptingSwitchCase UnreachableCase, IReadOnlyList<ScriptingSwitchCase> CoveredBy)>();
        if (cases is null)
        {
            return result;
        }

        var ordered = GetEvaluationOrder(cases);
        for (var index = 1; index < ordered.Count; index++)
        {
            var coveringCases = FindCoveringCases(ordered, index);
            if (coveringCases.Count > 0)
            {
                result.Add((ordered[index], coveringCases));
            }
        }

        return result;
    }

    /// <summary>
    /// Returns the default tuple, with both parts null, when no case is unreachable.
    /// </summary>
    public static (ScriptingSwitchCase UnreachableCase, IReadOnlyList<ScriptingSwitchCase> CoveredBy) FindUnreachableCase(
        IEnumerable<ScriptingSwitchCase> cases) => FindUnreachableCases(cases).FirstOrDefault();
    public static string GetUnreachableCaseError(ScriptingSwitchCase unreachable, IReadOnlyList<ScriptingSwitchCase> coveredBy)
    {
        ArgumentNullException.ThrowIfNull(unreachable);
        ArgumentNullException.ThrowIfNull(coveredBy);
        // Callers must pass a non-empty covering list, as FindCoveringCases returns when it finds
        // a case unreachable.
        if (coveredBy.Count == 0)
        {
            throw new ArgumentException("At least one covering case is required.", nameof(coveredBy));
        }

        if (coveredBy.Count > 1)
        {
            var representations = string.Join(", ", coveredBy.Select(c => "'" + c.Representation + "'"));
            return string.Format(Error_SwitchCase_ShadowedByCombination, unreachable.Representation, representations);
        }

        var coveringCase = coveredBy[0];
        // With one covering case, the message distinguishes an equivalent condition (a duplicate)
        // from a broader condition that hides the case.
        return IsSameCaseCondition(coveringCase.CaseSign, coveringCase.CaseValue, unreachable.CaseSign, unreachable.CaseValue)
            ? string.Format(Error_SwitchCase_Duplicate, unreachable.Representation)
            : string.Format(Error_SwitchCase_Shadowed, unreachable.Representation, coveringCase.Representation);
    }

    public static IReadOnlyList<string> GetUnreachableCaseWarnings(IEnumerable<ScriptingElementBase> rootElements)
    {
        var result = new List<string>();
        if (rootElements is null)
        {
            return result;
        }

        foreach (var (element, _, _) in EnumerateElements(rootElements))
        {
            if (element is not ScriptingSwitch scriptingSwitch)
            {
                continue;
            }

            // The warning format receives the switch representation and the full error text for
            // the unreachable case.
            foreach (var (unreachable, coveringCases) in FindUnreachableCases(scriptingSwitch.Cases))
            {
                result.Add(string.Format(Warning_SwitchCase_Unreachable, scriptingSwitch.Representation, GetUnreachableCaseError(unreachable, coveringCases)));

            }
        }

        return result;
    }

    /// <summary>
    /// Works in two stages. First it looks for any single earlier case that shadows the target by
    /// the sign rules. Otherwise it merges the ranges of the earlier cases that overlap the target
    /// and requires them to contain all of the target's ranges.
    /// </summary>
    private static IReadOnlyList<ScriptingSwitchCase> FindCoveringCases(
        List<ScriptingSwitchCase> ordered, int targetIndex)
    {
        var target = ordered[targetIndex];

        // A single earlier case that shadows the target is enough.
        for (var earlier = 0; earlier < targetIndex; earlier++)
        {
            if (IsShadowedBy(ordered[earlier].CaseSign, ordered[earlier].CaseValue, target.CaseSign, target.CaseValue))
            {
                return [ordered[earlier]];
            }
        }

        // The target's ranges use its own value as bound. A variable value gets bound 0, which is
        // consistent because earlier cases qualify only when they name the same variable.
        if (!TryGetBound(target.CaseValue, target.CaseValue, out var targetBound)
            || !TryGetValueRanges(target.CaseSign, targetBound, out var targetRanges)
            || targetRanges.Count == 0)
        {
            return [];
        }

        var contributingCases = new List<ScriptingSwitchCase>();
        var coveredRanges = new List<ValueRange>();
        for (var earlier = 0; earlier < targetIndex; earlier++)
        {
            var earlierCase = ordered[earlier];
            if (!TryGetBound(earlierCase.CaseValue, target.CaseValue, out var earlierBound)
                || !TryGetValueRanges(earlierCase.CaseSign, earlierBound, out var earlierRanges))
            {
                continue;
            }

            // Only cases that share values with the target contribute, so unrelated earlier cases
            // stay out of the message.
            if (earlierRanges.Any(range => targetRanges.Any(range.Overlaps)))
            {
                contributingCases.Add(earlierCase);
                coveredRanges.AddRange(earlierRanges);
            }
        }

        // Multiple cases can also cover the target together, e.g. <=,10 followed by >=,10.
        var merged = MergeRanges(coveredRanges);
        // Merged coverage is reported only when more than one case contributed. Example: target
        // '<>,5' after '<,5' and '>,5' has ranges (-inf,5) and (5,+inf]. These do not touch at 5,
        // yet each lies inside one merged range, so both earlier cases are returned.
        return targetRanges.All(range => merged.Any(m => m.Contains(range))) && contributingCases.Count > 1
            ? contributingCases
            : [];
    }

    /// <summary>
    /// Places a case value on the number line relative to the target. If the target value is a
    /// literal, the value must be one too. If the target is a variable, only that same exact name
    /// qualifies and is placed at 0, since both sides then stand for the same unknown number.
    /// </summary>
    private static bool TryGetBound(string value, string targetValue, out double bound)
    {
        bound = 0;
        if (TryParseCaseLiteral(targetValue, out _))
        {
            return TryParseCaseLiteral(value, out bound);
        }

        if (value is not null
            && Regex_ExactVariableName.IsMatch(value)
            && string.Equals(value, targetValue, StringComparison.Ordinal))
        {
            return true;
        }

        return false;
    }

    /// <summary>
    /// Turns sign and bound into the values the condition matches; '&lt;&gt;' needs two ranges
    /// because the bound itself is excluded. An unknown sign gives null and false, and empty ranges
    /// are dropped.
    /// </summary>
    private static bool TryGetValueRanges(string? sign, double bound, out List<ValueRange> ranges)
    {
        ValueRange[]? candidates = sign switch
        {
            "==" => [new ValueRange(bound, true, bound, true)],
            "<>" => [new ValueRange(double.NegativeInfinity, true, bound, false),
                new ValueRange(bound, false, double.PositiveInfinity, true)],
            ">" => [new ValueRange(bound, false, double.PositiveInfinity, true)],
            ">=" => [new ValueRange(bound, true, double.PositiveInfinity, true)],
            "<" => [new ValueRange(double.NegativeInfinity, true, bound, false)],
            "<=" => [new ValueRange(double.NegativeInfinity, true, bound, true)],
            _ => null
        };
        ranges = candidates?.Where(range => !range.IsEmpty).ToList();
        return ranges is not null;
    }

    private static List<ValueRange> MergeRanges(List<ValueRange> ranges)
    {
        var merged = new List<ValueRange>();
        // Sorting by low end, inclusive before exclusive on ties, lets each range merge only with
        // the last merged one. Example: (-inf,10] and [10,+inf] touch at 10 and merge into one
        // range covering every value.
        foreach (var range in ranges.OrderBy(r => r.Low).ThenBy(r => r.LowInclusive ? 0 : 1))
        {
            if (merged.Count > 0 && merged[^1].OverlapsOrTouches(range))
            {
                merged[^1] = merged[^1].Union(range);
            }
            else
            {
                merged.Add(range);
            }
        }

        return merged;
    }

    /// <summary>
    /// OrderBy is stable, so cases with equal CaseOrderNo keep their input order; null entries are
    /// dropped.
    /// </summary>
    private static List<ScriptingSwitchCase> GetEvaluationOrder(IEnumerable<ScriptingSwitchCase> cases) =>
        cases.Where(c => c is not null).OrderBy(c => c!.CaseOrderNo).ToList()!;

    /// <summary>
    /// Valid signs are those listed in ScriptExecution.CompareItems; any other sign turns off the
    /// shadowing checks.
    /// </summary>
    private static bool IsCompareSign(string? sign) =>
        sign is not null && ScriptExecution.CompareItems.Contains(sign);

    /// <summary>
    /// Tells whether the earlier sign matches the later case's single value, given comparison =
    /// sign(earlier - later). For '&gt;' the later value must be larger, so comparison must be
    /// below 0.
    /// </summary>
    private static bool IsMatchedBy(string earlierSign, int comparison) =>
        earlierSign switch
        {
            ">" => comparison < 0,
            ">=" => comparison <= 0,
            "==" => comparison == 0,
            "<>" => comparison != 0,
            "<=" => comparison >= 0,
            "<" => comparison > 0,
            _ => false
        };

    private static bool TryCompareCaseValues(string? valueA, string? valueB, out int comparison)
    {
        comparison = 0;

        // Two literals compare numerically. Otherwise only an identical exact variable name
        // compares, as equal, so 'limit' against 'limit' gives 0.
        if (TryParseCaseLiteral(valueA, out var numberA) && TryParseCaseLiteral(valueB, out var numberB))
        {
            comparison = Math.Sign(numberA.CompareTo(numberB));
            return true;
        }

        return valueA is not null
               && Regex_ExactVariableName.IsMatch(valueA)
               && string.Equals(valueA, valueB, StringComparison.Ordinal);
    }

    private static bool TryParseCaseLiteral(string? value, out double number)
    {
        number = 0;
        // Text must match the shared numeric pattern before any parsing is tried.
        if (string.IsNullOrEmpty(value) || !Regex_NumericValue.IsMatch(value))
        {
            return false;
        }

        // Hex literals parse as uint, so values above FFFFFFFF fail. A 0x anywhere else in the
        // text is refused instead of being passed to the double parser.
        if (value.StartsWith("0x", StringComparison.OrdinalIgnoreCase))
        {
            var parsedHex = uint.TryParse(value.AsSpan(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out var hexValue);
            number = hexValue;
            return parsedHex;
        }

        // Uses invariant culture with Float and AllowThousands, so '.' is the decimal point and
        // ',' is accepted as a group separator.
        return !value.Contains("0x", StringComparison.OrdinalIgnoreCase)
               && double.TryParse(value, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out number);
    }

    /// <summary>
    /// Checks that a calculateFormula formula is syntactically valid. Variable names are replaced
    /// by a neutral operand and the result is parsed as a data column expression.
    /// </summary>
    public static bool TryValidateFormulaSyntax(string? formula, out string errorMessage)
    {
        errorMessage = string.Empty;
        // Blank formulas pass here; a missing formula is reported by ValidateNodeCommand.
        if (string.IsNullOrWhiteSpace(formula))
        {
            return true;
        }

        // Formulas longer than 1024 characters are rejected.
        if (formula.Length > 1024)
        {
            errorMessage = string.Format(Error_CalculateFormula_TooLong, 1024);
            return false;
        }

        // Every letter-led token becomes the operand 1, so the parser judges only operators,
        // parentheses and numbers. For example, 'speed * 2 + offset' is checked as '1 * 2 + 1'.
        var candidate = Regex_FormulaVariableToken.Replace(formula, "1");
        try
        {
            // The column is discarded; only whether the expression constructor throws matters.
            _ = new DataColumn("formula", typeof(object), candidate);
            return true;
        }
        catch (Exception ex) when (ex is InvalidExpressionException or FormatException or OverflowException)
        {
            // The parser's own message becomes the detail that the caller places into the
            // InvalidSyntax format. Exceptions of other types are not caught and reach the caller.
            errorMessage = ex.Message;
            return false;
        }
        catch (IndexOutOfRangeException)
        {
            // The expression parser throws this for some inputs; the formula is reported as too complex.
            errorMessage = Error_CalculateFormula_TooComplex;
            return false;
        }
    }

    /// <summary>
    /// Every identifier token in the formula must already be in scope, and the first undefined one
    /// is reported. The output name is added only later, so a formula cannot use its own result
    /// name unless it was defined earlier.
    /// </summary>
    private static string ValidateFormulaArguments(
        ScriptingCommand scriptingCommand, HashSet<string> variablesList)
    {
        var formula = scriptingCommand.Arguments.ElementAtOrDefault(1);
        if (string.IsNullOrWhiteSpace(formula))
        {
            return string.Empty;
        }

        // A formula can reference several variables; check every referenced variable.
        foreach (Match match in Regex_VariableName.Matches(formula))
        {
            if (!variablesList.Contains(match.Value))
            {
                return string.Format(Error_CalculateFormula_VariableNotDefined, match.Value);
            }
        }

        return string.Empty;
    }

    private static string ValidateNodeSwitch(
        ScriptingSwitch scriptingSwitch, HashSet<string> variablesList)
    {
        // A null variable is treated as empty and passes. A switch on '0x10' or 'a+b' needs no
        // definition, while 'mode' must be defined before the switch.
        var switchVariable = (scriptingSwitch.Variable ?? string.Empty).Trim();
        // only exact variable names have to be defined
        return !string.IsNullOrEmpty(switchVariable) && Regex_ExactVariableName.IsMatch(switchVariable) && !variablesList.Contains(switchVariable)
            ? string.Format(Error_Switch_VariableNotDefined, switchVariable)
            : string.Empty;
    }

    private static string ValidateNodeSwitchCase(
        ScriptingSwitchCase scriptingSwitchCase, HashSet<string> variablesList)
    {
        // Checked against the scope from before the switch, because AdvanceSwitchCasesFrame resets
        // the scope before calling this method.
        var caseValue = (scriptingSwitchCase.CaseValue ?? string.Empty).Trim();
        // only exact variable names have to be defined
        return !string.IsNullOrEmpty(caseValue) && Regex_ExactVariableName.IsMatch(caseValue) && !variablesList.Contains(caseValue)
            ? string.Format(Error_SwitchCase_VariableNotDefined, caseValue)
            : string.Empty;
    }
}
