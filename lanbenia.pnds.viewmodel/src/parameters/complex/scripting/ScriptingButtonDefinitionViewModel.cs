/*
 * Wraps a stored scripting button definition for binding by copying its name and its command,
 * switch and group lists, and tracks running and stopping flags. Setting the name or any list also
 * raises a change for ToolTipSummary, so a bound tooltip is rebuilt. The summary merges all three
 * lists, sorts them by OrderNo and lists a capped number of truncated lines. SetAllElements splits
 * a mixed sequence back into the three lists by type.
 */
using CommunityToolkit.Mvvm.ComponentModel;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.Properties;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Text;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting;

public class ScriptingButtonDefinitionViewModel : ObservableRecipient
{
    /// <summary>
    /// At most this many element lines appear in the tooltip, and the rest are reported as a single
    /// count line.
    /// </summary>
    public const int MaxToolTipElements = 5;
    public const int MaxToolTipLineLength = 80;

    private bool _running;
    private bool _stopping;
    private string _scriptName = string.Empty;
    private List<ScriptingCommand> _scriptCode = [];
    private List<ScriptingSwitch> _scriptSwitches = [];
    private List<ScriptingGroup> _scriptGroups = [];
    public ScriptingButtonDefinitionViewModel(ScriptingButtonDefinition definition)
    {
        ScriptName = definition.ScriptName;
        Running = false;
        ScriptCode = definition.ScriptCode;
        ScriptSwitches = definition.ScriptSwitches;
        ScriptGroups = definition.ScriptGroups;
    }

    public string ScriptName
    {
        get => _scriptName; set
        {
            // The summary starts with the name, so it changes too.
            _scriptName = value; OnPropertyChanged(nameof(ScriptName)); OnPropertyChanged(nameof(ToolTipSummary));
        }
    }

    public List<ScriptingSwitch> ScriptSwitches
    {
        get => _scriptSwitches; set
        {
            _scriptSwitches = value;
            OnPropertyChanged(nameof(ScriptSwitches));
            OnPropertyChanged(nameof(ToolTipSummary));
        }
    }

    public List<ScriptingCommand> ScriptCode
    {
        get => _scriptCode; set
        {
            _scriptCode = value;
            OnPropertyChanged(nameof(ScriptCode));
            OnPropertyChanged(nameof(ToolTipSummary));
        }
    }

    public List<ScriptingGroup> ScriptGroups
    {
        get => _scriptGroups; set
        {
            _scriptGroups = value;
            OnPropertyChanged(nameof(ScriptGroups));
            OnPropertyChanged(nameof(ToolTipSummary));
        }
    }

    public string ToolTipSummary
    {
        get
        {
            var builder = new StringBuilder(ScriptName);
            // Null elements are removed before sorting, which reads OrderNo. OrderBy is stable, so
            // elements with equal OrderNo keep the command, switch, group order.
            var elements = GetAllElements().Where(element => element is not null).OrderBy(element => element.OrderNo).ToList();

            // With no elements the tooltip is the name followed by the localized "no elements"
            // text.
            if (elements.Count == 0)
            {
                _ = builder.AppendLine();
                _ = builder.Append(Resources.ScriptingModule_ScriptingButtonDefinitionViewModel_ToolTipNoElements_Text);
                return builder.ToString();
            }

            foreach (var element in elements.Take(MaxToolTipElements))
            {
                _ = builder.AppendLine();
                _ = builder.Append(TruncateToolTipLine(GetDisplayText(element)));
            }

            // Example: 8 elements give 5 lines followed by the format filled with 3.
            if (elements.Count > MaxToolTipElements)
            {
                _ = builder.AppendLine();
                _ = builder.Append(string.Format(Resources.ScriptingModule_ScriptingButtonDefinitionViewModel_ToolTipMoreElements_Format, elements.Count - MaxToolTipElements));
            }

            return builder.ToString();
        }
    }

    public bool Running
    {
        get => _running; set
        {
            _running = value; OnPropertyChanged(nameof(Running));
        }
    }
    public bool Stopping
    {
        get => _stopping; set
        {
            _stopping = value; OnPropertyChanged(nameof(Stopping));
        }
    }

    public IEnumerable<ScriptingElementBase> GetAllElements()
    {
        // The sequence is lazy, so it reads the current lists when it is enumerated.
        return ScriptCode.Cast<ScriptingElementBase>().Concat(ScriptSwitches).Concat(ScriptGroups);
    }

    public void SetAllElements(IEnumerable<ScriptingElementBase> elements)
    {
        // The elements are materialized first so that a lazy source, such as this instance's
        // GetAllElements, is fully read before the setters replace the lists. An element of none
        // of the three types is dropped.
        var all = elements.ToList();
        ScriptCode = all.OfType<ScriptingCommand>().ToList();
        ScriptSwitches = all.OfType<ScriptingSwitch>().ToList();
        ScriptGroups = all.OfType<ScriptingGroup>().ToList();
    }

    private static string GetDisplayText(ScriptingElementBase element)
    {
        // A whitespace-only UserRepresentation falls back to Representation.
        return !string.IsNullOrWhiteSpace(element.UserRepresentation) ? element.UserRepresentation : element.Representation;
    }

    private static string TruncateToolTipLine(string? text)
    {
        // Null becomes empty, and line breaks become spaces, so each element takes one tooltip
        // line.
        var singleLine = (text ?? string.Empty).ReplaceLineEndings(" ");
        // Example: a 100-character text keeps its first 79 characters plus "…", which gives 80.
        return singleLine.Length <= MaxToolTipLineLength
            ? singleLine
            : $"{singleLine.AsSpan(0, MaxToolTipLineLength - 1)}…";
    }
}
