using lanbenia.pnds.model.persistance.tree.data;
using System.Collections.Generic;
using System.Windows;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// The computed positions of a scripting graph layout.
/// </summary>
public sealed class LayoutResult
{
	/// <summary>Position of each element node.</summary>
	public Dictionary<ScriptingElementBase, Point> ElementPositions { get; } = new Dictionary<ScriptingElementBase, Point>();

	/// <summary>Position of each switch case.</summary>
	public Dictionary<ScriptingSwitchCase, Point> CasePositions { get; } = new Dictionary<ScriptingSwitchCase, Point>();

	/// <summary>Position of each switch's end node.</summary>
	public Dictionary<ScriptingSwitch, Point> SwitchEndPositions { get; } = new Dictionary<ScriptingSwitch, Point>();
}

/// <summary>
/// Measured node sizes passed to the layout.
/// </summary>
public sealed class NodeSizeHints
{
	/// <summary>Measured size of each element node.</summary>
	public IReadOnlyDictionary<ScriptingElementBase, Size>? ElementSizes { get; init; }

	/// <summary>Measured size of each switch case.</summary>
	public IReadOnlyDictionary<ScriptingSwitchCase, Size>? CaseSizes { get; init; }

	/// <summary>Measured size of each switch's end node.</summary>
	public IReadOnlyDictionary<ScriptingSwitch, Size>? SwitchEndSizes { get; init; }

	/// <summary>Whether any size is present.</summary>
	public bool HasAny => ElementSizes?.Count > 0 || CaseSizes?.Count > 0 || SwitchEndSizes?.Count > 0;
}
