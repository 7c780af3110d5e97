using lanbenia.pnds.model.enums;
using lanbenia.pnds.model.persistance.tree.data;
using lanbenia.pnds.viewmodel.Properties;
using System;

namespace lanbenia.pnds.viewmodel.parameters.complex.scripting.graph;

/// <summary>
/// Render view-model for a Command node: 1:1 wrapper around a
/// <see cref="ScriptingCommand"/>. The title is a read-only projection of the
/// command's Representation (or the UserRepresentation if the operator
/// renamed it).
/// </summary>
public class CommandNodeViewModel : ScriptNodeBaseViewModel
{
	/// <summary>The wrapped command element.</summary>
	public ScriptingCommand Command { get; }

	/// <inheritDoc />
	public override string Title => IsGhost
		? Resources.ScriptingModule_CommandNodeViewModel_GhostTitle
		: !string.IsNullOrWhiteSpace(Command.UserRepresentation)
			? Command.UserRepresentation
			: Command.Representation;

	/// <inheritDoc />
	public override ScriptingNodeType NodeType => ScriptingNodeType.Command;

	/// <inheritDoc />
	public override bool CanRename => true;

	/// <inheritDoc />
	public override string Representation => Command.Representation;

	/// <inheritDoc />
	public override string UserRepresentation => Command.UserRepresentation;

	/// <inheritDoc />
	protected override void ApplyRename(string newTitle) => Command.UserRepresentation = newTitle;

	/// <summary>The order number of the wrapped command.</summary>
	public int OrderNo => Command.OrderNo;

	/// <summary>The command's format as translated description text.</summary>
	public string Format => Command.Format.GetDescriptionTranslated();

	/// <summary>
	/// Whether this command shows the format widget, derived from its <c>CommandType</c>.
	/// </summary>
	public bool ShowFormat => Command.CommandType switch
	{
		ScriptingCommandType.ReadOd => true,
		ScriptingCommandType.WriteOd => true,
		ScriptingCommandType.WaitFor => true,
		_ => false,
	};

	/// <summary>
	/// The ghost state takes priority in Title. A whitespace-only UserRepresentation falls back to
	/// Representation, even though a rename may store it.
	/// </summary>
	public CommandNodeViewModel(ScriptingCommand command) : base()
	{
		// A null command fails here, so Title and the other forwarding members can dereference
		// Command without a check.
		Command = command ?? throw new ArgumentNullException(nameof(command));
	}
}
