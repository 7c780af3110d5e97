using System.Collections.Generic;
using System.Linq;

namespace lanbenia.pnds.model.persistance.tree.data;

public class ScriptingButtonDefinition
{
    /// <summary>
    /// The list fields below start out empty and their setters turn null into a new list. The
    /// getters therefore never return null, even after deserialising a missing element.
    /// </summary>
    private List<ScriptingCommand> _scriptCode = new();
    public string ScriptName { get; set; } = null!;

    /// <summary>
    /// List of scripting commands
    /// </summary>
    public List<ScriptingCommand> ScriptCode
    {
        get => _scriptCode;
        set => _scriptCode = value ?? new List<ScriptingCommand>();
    }

    private List<ScriptingSwitch> _scriptSwitches = new();

    public List<ScriptingSwitch> ScriptSwitches
    {
        get => _scriptSwitches;
        set => _scriptSwitches = value ?? new List<ScriptingSwitch>();
    }

    private List<ScriptingGroup> _scriptGroups = new();

    /// <summary>
    /// Groups that can be placed at the top level of the script tree. <br/>
    /// Kept separate from <see cref="ScriptCode"/> and <see cref="ScriptSwitches"/> so
    /// that the XML serializer can distinguish all three element types.
    /// </summary>
    public List<ScriptingGroup> ScriptGroups
    {
        get => _scriptGroups;
        set => _scriptGroups = value ?? new List<ScriptingGroup>();
    }

    /// <summary>
    /// Returns every top-level scripting element as a single homogeneous sequence. <br/>
    /// Used where a scripting button is iterated or executed as a whole tree.
    /// </summary>
    public IEnumerable<ScriptingElementBase> GetAllElements()
        => ScriptCode.Cast<ScriptingElementBase>().Concat(ScriptSwitches).Concat(ScriptGroups);

    /// <summary>
    /// Repopulates <see cref="ScriptCode"/>, <see cref="ScriptSwitches"/> and
    /// <see cref="ScriptGroups"/> from a polymorphic element sequence. <br/>
    /// Call this after trimming, duplicating or moving elements so the three per-type
    /// lists the serializer relies on stay consistent with the underlying tree.
    /// </summary>
    public void SetAllElements(IEnumerable<ScriptingElementBase> elements)
    {
        // The input is materialised once so a lazy sequence is enumerated only a single time
        // across the three filters. Elements of any other subtype are dropped.
        List<ScriptingElementBase> all = elements.ToList();
        ScriptCode = all.OfType<ScriptingCommand>().ToList();
        ScriptSwitches = all.OfType<ScriptingSwitch>().ToList();
        ScriptGroups = all.OfType<ScriptingGroup>().ToList();
    }

}
