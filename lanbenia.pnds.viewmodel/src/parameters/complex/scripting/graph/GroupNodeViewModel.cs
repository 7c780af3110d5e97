using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using System;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// Render view-model for a Group node: 1:1 wrapper around a
/// <see cref="ScriptingGroup"/>.
/// </summary>
public class GroupNodeViewModel : ScriptNodeBaseViewModel
{
	/// <summary>The wrapped group element.</summary>
	public ScriptingGroup Group { get; }

	/// <inheritDoc />
	public override string Title => !string.IsNullOrWhiteSpace(Group.UserRepresentation)
		? Group.UserRepresentation
		: Group.Representation;

	/// <inheritDoc />
	public override ScriptingNodeType NodeType => ScriptingNodeType.Group;

	/// <inheritDoc />
	public override bool CanRename => true;

	/// <inheritDoc />
	public override string Representation => Group.Representation;

	/// <inheritDoc />
	public override string UserRepresentation => Group.UserRepresentation;

	/// <summary>
	/// The operator-facing heading of the group: its user representation, or its type
	/// label when none is set.
	/// </summary>
	public string Heading => !string.IsNullOrWhiteSpace(Group.UserRepresentation)
		? Group.UserRepresentation
		: Group.TypeLabel;

	/// <summary>
	/// The summary of the group's contents, forwarded from <see cref="ScriptingGroup.ContentSummary"/>.
	/// </summary>
	public string ContentSummary => Group.ContentSummary;

	/// <inheritDoc />
	protected override void ApplyRename(string newTitle)
	{
		Group.UserRepresentation = newTitle;
		// Heading reads UserRepresentation but is not raised by the base rename, so it is raised
		// here after the new value is stored.
		OnPropertyChanged(nameof(Heading)); // The heading mirrors the user representation.
	}

	/// <summary>The order number of the wrapped group.</summary>
	public int OrderNo => Group.OrderNo;

	/// <summary>The number of contained elements.</summary>
	public int ChildCount => Group.Elements.Count;

	public GroupNodeViewModel(ScriptingGroup group) : base()
	{
		// A null group fails here, so every forwarding property can dereference Group without a
		// check.
		Group = group ?? throw new ArgumentNullException(nameof(group));
	}
}
