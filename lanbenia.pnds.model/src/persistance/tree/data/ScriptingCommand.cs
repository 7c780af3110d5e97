/*
 * Models one command in a scripting button's tree and turns its type and string arguments into one
 * line of localized text. Arguments are positional: each command type reads fixed indexes, and
 * GetRepresentation returns the illegal-definition text when too few are present. OptionalSuffix
 * appends labelled extras only for non-blank arguments. BitTargetLabel chooses between a mask
 * label and a bit label from an argument's prefix. Duplicates get their own argument list, so
 * editing a copy's arguments leaves the original unchanged.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.Json.Serialization;
using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.Properties;


namespace lanbenia.pnds.model.persistance.tree.data;

public class ScriptingCommand : ScriptingElementBase
{
    private List<string> _arguments = new();

    public ScriptingCommand()
    {
        // Tags the element as a command for code that branches on ElementType rather than on the
        // runtime type.
        ElementType = ScriptingElementType.Command;
    }


    public override int OrderNo { get; set; }

    public ScriptingCommandType CommandType { get; set; }

    public ScriptingFormat Format { get; set; }

    /// <summary>
    /// The getter never returns null, because the setter swaps null for an empty list.
    /// </summary>
    public List<string> Arguments
    {
        get => _arguments;
        set => _arguments = value ?? new List<string>();
    }

    [JsonIgnore]
    public override string TypeLabel => CommandType.GetDescriptionTranslated();

    private static string IllegalDefinition => Resources.ScriptingCommand_Variable_Illegal_definition;

    /// <summary>
    /// Recomputed on every read from the current Arguments and CommandType. JsonIgnore keeps this
    /// derived text out of the saved JSON.
    /// </summary>
    [JsonIgnore]
    public override string Representation => GetRepresentation(Arguments, CommandType);

    /// <summary>
    /// Minimum argument counts: ReadOd, WriteOd and CalculateFormula need 2, Sleep needs 1, WaitFor
    /// needs 3, and Exit needs none. Any other type gives the illegal text. Example: WriteOd with
    /// ["A", "", "0x0F"] has an empty second argument, so the no-target format is used, followed by
    /// a suffix with the mask label for "0x0F".
    /// </summary>
    public static string GetRepresentation(List<string> arguments, ScriptingCommandType commandType)
    {

        if (arguments == null)
            return IllegalDefinition;

        // For WaitFor, index 3 adds a timeout suffix, index 4 a bit or mask suffix, and index 5 a
        // timeout-flag suffix. Exit falls back to the word "script" when its first argument is
        // missing or blank.
        return commandType switch
        {
            ScriptingCommandType.ReadOd => arguments.Count <= 1
                ? IllegalDefinition
                : string.Format(Resources.ScriptingCommand_Case_ReadOd, arguments[0], arguments[1]),

            ScriptingCommandType.WriteOd => arguments.Count <= 1
                ? IllegalDefinition
                : string.IsNullOrEmpty(arguments[1])
                    ? string.Format(Resources.ScriptingCommand_Case_WriteOd_NoTarget, arguments[0],
                        OptionalSuffix(arguments, BitTargetLabel(arguments, 2), 2))
                    : string.Format(Resources.ScriptingCommand_Case_WriteOd_WithTarget, arguments[0], arguments[1],
                        OptionalSuffix(arguments, BitTargetLabel(arguments, 2), 2)),

            ScriptingCommandType.CalculateFormula => arguments.Count <= 1
                ? IllegalDefinition
                : string.Format(Resources.ScriptingCommand_Case_CalculateFormula, arguments[0], arguments[1]),

            ScriptingCommandType.Sleep => arguments.Count <= 0
                ? IllegalDefinition
                : string.Format(Resources.ScriptingCommand_Case_Sleep, arguments[0]),

            ScriptingCommandType.WaitFor => arguments.Count <= 2
                ? IllegalDefinition
                : string.IsNullOrEmpty(arguments[2])
                    ? string.Format(Resources.ScriptingCommand_Case_WaitFor_NoTarget, arguments[0],
                        OptionalSuffix(arguments, Resources.ScriptingCommand_Variable_timeout, 3),
                        OptionalSuffix(arguments, BitTargetLabel(arguments, 4), 4) 
                        + OptionalSuffix(arguments, Resources.ScriptingCommand_Variable_timeoutFlag, 5))
                    : string.Format(Resources.ScriptingCommand_Case_WaitFor_WithTarget, arguments[0], arguments[1], arguments[2],
                        OptionalSuffix(arguments, Resources.ScriptingCommand_Variable_timeout, 3),
                        OptionalSuffix(arguments, BitTargetLabel(arguments, 4), 4) 
                        + OptionalSuffix(arguments, Resources.ScriptingCommand_Variable_timeoutFlag, 5)),

            ScriptingCommandType.Exit =>
                string.Format(
                    Resources.ScriptingCommand_Case_Exit,
                    arguments.ElementAtOrDefault(0) is { } exitValue && !string.IsNullOrWhiteSpace(exitValue)
                        ? exitValue
                        : "script"),

            _ => IllegalDefinition
        };
    }

    /// <summary>
    /// Returns the mask label when the argument starts with "0x" in either letter case. Otherwise,
    /// including when the index is past the end and ElementAtOrDefault gives null, it returns the
    /// bit label.
    /// </summary>
    private static string BitTargetLabel(List<string> arguments, int index)
    {
        string? value = arguments.ElementAtOrDefault(index);
        return value != null && value.StartsWith("0x", StringComparison.OrdinalIgnoreCase)
               ? Resources.ScriptingCommand_Variable_mask
               : Resources.ScriptingCommand_Variable_bit;
    }

    /// <summary>
    /// Returns an empty string for a missing, null or whitespace argument, so callers can join
    /// suffixes without checks. Example: WaitFor with 5 arguments gets the timeout and bit-or-mask
    /// suffixes but no timeout-flag suffix.
    /// </summary>
    private static string OptionalSuffix(List<string>? arguments, string label,  int index)
    {
        if (arguments == null)
            return string.Empty;

        string returnValue = string.Empty;

        if (arguments.ElementAtOrDefault(index) is { } value && !string.IsNullOrWhiteSpace(value))
            returnValue = string.Format(Resources.ScriptingCommand_Variable_OptionalSuffix, label, value);

        return returnValue;
    }

    /// <summary>
    /// A command has no children, so a shallow copy is already complete. Only OrderNo is replaced.
    /// </summary>
    public override ScriptingElementBase Duplicate(int orderNo)
        => CreateShallowCopy(orderNo);

    /// <summary>
    /// The argument list is copied into a new list, so adding or removing arguments on either
    /// command does not affect the other. ElementType comes from the constructor.
    /// </summary>
    protected override ScriptingElementBase CreateShallowCopy(int orderNo) => new ScriptingCommand
    {
        OrderNo = orderNo,
        Format = Format,
        CommandType = CommandType,
        Arguments = new List<string>(Arguments),
        UserRepresentation = UserRepresentation
    };

    /// <summary>
    /// Orders by OrderNo alone, so two commands with equal numbers compare as 0. A null other
    /// throws.
    /// </summary>
    public override int CompareTo(ScriptingElementBase other)
        => OrderNo.CompareTo(other.OrderNo);
}
